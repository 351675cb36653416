/*
 * Backs the supervisor's pages: today's client list, the chosen Client and its teams, the chosen
 * Team's location, and photos of client and team. Client and Team are set from outside, and most
 * commands act on them, so they must be set first. Each command is built once on first read and
 * runs its service work through RunServiceCall; the two list fetches also go through Refresh.
 * Closing or reopening an activity arrives as a CloseProject or ReOpenProject message or through
 * ReOpenCommand. Every one of these paths ends in SetExpired.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    /// <summary>
    /// A supervisor's clients of today, one client's activity and its teams.
    /// </summary>
    public class SupervisorViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts as the service singleton's own Clients collection, so until
        /// FetchCustomerItemsCommand replaces it the page shows that shared instance.
        /// </summary>
        Collection<Client> _clients = UsermodelServices.Instance.Clients;
        Client _client;
        ObservableCollection<Team> _teams = new ObservableCollection<Team>();
        Team _team;
        /// <summary>
        /// Starts true, because nothing is being fetched when the view model is created.
        /// </summary>
        bool _isNotRemoteRefresh = true;

        public SupervisorViewModel()
        {
            // BaseContentPage asks after confirming; only this view model's own page is answered.
            MessagingCenter.Subscribe<BaseViewModel>(this, Messages.CloseProject, async sender =>
            {
                if (sender == this)
                {
                    await SetExpired(true);
                }
            });
            MessagingCenter.Subscribe<BaseViewModel>(this, Messages.ReOpenProject, async sender =>
            {
                if (sender == this)
                {
                    await SetExpired(false);
                }
            });
        }

        public Collection<Client> Clients
        {
            get { return _clients; }
            set { SetPropertyChanged(ref _clients, value); }
        }

        public Client Client
        {
            get { return _client; }
            set { SetPropertyChanged(ref _client, value); }
        }

        public ObservableCollection<Team> Teams
        {
            get { return _teams; }
            set { SetPropertyChanged(ref _teams, value); }
        }

        public Team Team
        {
            get { return _team; }
            set { SetPropertyChanged(ref _team, value); }
        }

        /// <summary>
        /// False while a list is fetched from the service.
        /// </summary>
        public bool IsNotRemoteRefresh
        {
            get { return _isNotRemoteRefresh; }
            set { SetPropertyChanged(ref _isNotRemoteRefresh, value); }
        }

        /// <summary>
        /// Follows the selected Client. With no client it reports false, so nothing counts as
        /// expired before one is chosen.
        /// </summary>
        public override bool IsExpired => Client?.IsExpired ?? false;

        Command fetchCustomerItemsCommand;

        public Command FetchCustomerItemsCommand
        {
            get
            {
                // Loads the clients for the device's local date. The fetched collection replaces
                // Clients as a whole, which raises its change notice once.
                return fetchCustomerItemsCommand ?? (fetchCustomerItemsCommand = new Command(async () => await Refresh(async () =>
                {
                    Clients = await UsermodelServices.Instance.GetCustomersByDate(DateTime.Today);
                })));
            }
        }

        Command fetchClientCommand;

        public Command FetchClientCommand
        {
            get
            {
                return fetchClientCommand ?? (fetchClientCommand = new Command(async () => await RunServiceCall(async () =>
                {
                    // Needs Client to be set. Only Name and the supervisor's number are copied
                    // onto the existing Client object, so its other state, such as IsExpired, is
                    // kept before Settings is saved.
                    var customer = await UsermodelServices.Instance.GetUserInfoByActivityId(Client.ActivityId);
                    Client.Name = customer.Name;
                    Client.SupervisorTelephoneNumber = customer.SupervisorTelephoneNumber;
                    Settings.Instance.Save();
                })));
            }
        }

        Command fetchTeamItemsCommand;

        /// <summary>
        /// The client's teams with their photos; Client.Teams shows the same list.
        /// </summary>
        public Command FetchTeamItemsCommand
        {
            get
            {
                return fetchTeamItemsCommand ?? (fetchTeamItemsCommand = new Command(async () => await Refresh(async () =>
                {
                    // The fetched list is copied into a new ObservableCollection, so the page gets
                    // one replacement through Teams instead of seeing teams change while their
                    // photos load.
                    var teams = new ObservableCollection<Team>(await TeamsServices.Instance.GetTeamsByActivityId(Client.ActivityId));
                    foreach (var team in teams)
                    {
                        // Each team must arrive with a Photo, whose PhotoId is read here. Photos
                        // are fetched one at a time in low resolution. When GetFoto gives null,
                        // the team keeps the Photo it came with.
                        var photo = await PhotoAlbumServices.Instance.GetFoto(team.Photo.PhotoId, PHOTO_RESOLUTION.LoRes);
                        if (photo != null)
                        {
                            photo.TeamName = team.Name;
                            photo.TeamId = team.TeamId;
                            team.Photo = photo;
                        }
                    }
                    Teams = teams;
                    // Collection<T> wraps the list it is given rather than copying it. Teams added
                    // later through Teams.Add in AddTeamCommand therefore also appear in
                    // Client.Teams.
                    Client.Teams = new Collection<Team>(teams);
                })));
            }
        }

        Command addTeamCommand;

        public Command AddTeamCommand
        {
            get
            {
                return addTeamCommand ?? (addTeamCommand = new Command(async () => await RunServiceCall(async () =>
                {
                    // The name counts from the teams currently loaded: with three in Teams, the
                    // service is asked for "Team 4". The created team is appended without
                    // refetching the list.
                    Teams.Add(await TeamsServices.Instance.CreateTeam(Client.ActivityId, $"Team {Teams.Count + 1}"));
                })));
            }
        }

        Command fetchTeamLocationCommand;

        /// <summary>
        /// The team's last known location; raising Team moves SupervisorTeamDetail's map to it.
        /// </summary>
        public Command FetchTeamLocationCommand
        {
            get
            {
                return fetchTeamLocationCommand ?? (fetchTeamLocationCommand = new Command(async () => await RunServiceCall(async () =>
                {
                    // When the service gives null, the previous LastKnownLocation is kept. Team is
                    // announced by name because only its contents changed, not the reference.
                    Team.LastKnownLocation = await TeamsServices.Instance.GetLocation(Team) ?? Team.LastKnownLocation;
                    SetPropertyChanged(nameof(Team));
                })));
            }
        }

        Command makeCustomerPhotoCommand;

        public Command MakeCustomerPhotoCommand
        {
            get
            {
                // Client and the service's mark method go to MakeEntityPhoto; MakeTeamPhotoCommand
                // uses the same helper with Team and MarkTeamFoto.
                return makeCustomerPhotoCommand ?? (makeCustomerPhotoCommand = new Command(async () => await RunServiceCall(() => MakeEntityPhoto(Client, UsermodelServices.Instance.MarkClientFoto))));
            }
        }

        Command makeTeamPhotoCommand;

        public Command MakeTeamPhotoCommand
        {
            get
            {
                return makeTeamPhotoCommand ?? (makeTeamPhotoCommand = new Command(async () => await RunServiceCall(() => MakeEntityPhoto(Team, TeamsServices.Instance.MarkTeamFoto))));
            }
        }

        Command makeEventPhotoCommand;

        public Command MakeEventPhotoCommand
        {
            get
            {
                // A new PhotoGallaryViewModel is made on each use, pointed at the Client, and its
                // command is executed at once. Nothing keeps that view model afterwards.
                return makeEventPhotoCommand ?? (makeEventPhotoCommand = new Command(() => new PhotoGallaryViewModel { GenericEntity = Client }.MakeEventPhotoCommand.Execute(null)));
            }
        }

        Command getEventPhotoFromAlbumCommand;

        public Command GetEventPhotoFromAlbumCommand
        {
            get
            {
                return getEventPhotoFromAlbumCommand ?? (getEventPhotoFromAlbumCommand = new Command(() => new PhotoGallaryViewModel { GenericEntity = Client }.GetEventPhotoFromAlbumCommand.Execute(null)));
            }
        }

        Command reOpenCommand;

        public Command ReOpenCommand
        {
            get
            {
                // Takes the same path as the ReOpenProject message, but without the sender check.
                return reOpenCommand ?? (reOpenCommand = new Command(async () => await SetExpired(false)));
            }
        }

        /// <summary>
        /// Closes or reopens the client's activity on the service.
        /// </summary>
        Task SetExpired(bool expired)
        {
            // The local flag and the Settings save come only after the service call returns, so a
            // failing call leaves Client.IsExpired as it was.
            return RunServiceCall(async () =>
            {
                if (expired)
                {
                    await UsermodelServices.Instance.SetActivityExpired(Client.ActivityId);
                }
                else
                {
                    await UsermodelServices.Instance.ReopenActivity(Client.ActivityId);
                }
                Client.IsExpired = expired;
                Settings.Instance.Save();
            });
        }

        /// <summary>
        /// Lowers IsNotRemoteRefresh around the call so bindings can show that a list is loading.
        /// </summary>
        async Task Refresh(Func<Task> action)
        {
            IsNotRemoteRefresh = false;
            await RunServiceCall(action);
            IsNotRemoteRefresh = true;
        }
    }
}
