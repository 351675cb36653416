/*
 * Backs a team member's pages around one Team that is set from outside. Its commands fetch the
 * share URL and push the phone's location, store the team's client in Settings, save TeamName as
 * the team's name, make photos, and open a phone call, the photo album or a web page. Each command
 * is created once on first read, and service work goes through RunServiceCall. The phone call
 * reads the client that FetchClientCommand stored, so that command must have run for the
 * supervisor's number to be known.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    /// <summary>
    /// A team member's team: its page, settings, share page and photo detail.
    /// </summary>
    public class TeamViewModel : BaseViewModel
    {
        Team _team;
        string _teamName;
        TeamPhoto _teamPhoto;
        TeamPhoto _albumPhoto;

        public Team Team
        {
            get { return _team; }
            set { SetPropertyChanged(ref _team, value); }
        }

        /// <summary>
        /// The name being edited; it becomes the team's name on SaveTeamInfoCommand.
        /// </summary>
        public string TeamName
        {
            get { return _teamName; }
            set { SetPropertyChanged(ref _teamName, value); }
        }

        public TeamPhoto TeamPhoto
        {
            get { return _teamPhoto; }
            set { SetPropertyChanged(ref _teamPhoto, value); }
        }

        public TeamPhoto AlbumPhoto
        {
            get { return _albumPhoto; }
            set { SetPropertyChanged(ref _albumPhoto, value); }
        }

        /// <summary>
        /// The base Expired flag counts as well as the team's own flag. With no Team, only the base
        /// value decides.
        /// </summary>
        public override bool IsExpired => Expired || (Team?.Expired ?? false);

        Command fetchTeamInfoCommand;

        /// <summary>
        /// Gets the team's share URL and sends the team's current location.
        /// </summary>
        public Command FetchTeamInfoCommand
        {
            get
            {
                return fetchTeamInfoCommand ?? (fetchTeamInfoCommand = new Command(async () => await RunServiceCall(async () =>
                {
                    // The share URL is set before the location step, so it is kept even when no
                    // location is available. Without a location, the old LastKnownLocation stays
                    // and nothing is posted.
                    Team.ShareUrl = await TeamsServices.Instance.GetShareUrlByActivityId(Team);
                    var location = await LocationService.GetLocation();
                    if (location != null)
                    {
                        Team.LastKnownLocation = location;
                        await TeamsServices.Instance.SetLocation(Team);
                    }
                })));
            }
        }

        Command fetchClientCommand;

        /// <summary>
        /// The team's client goes into Settings: uploads and the guide's number read it there.
        /// </summary>
        public Command FetchClientCommand
        {
            get
            {
                return fetchClientCommand ?? (fetchClientCommand = new Command(async () => await RunServiceCall(async () =>
                {
                    Settings.Instance.AddClient(await UsermodelServices.Instance.GetUserInfoByActivityId(Team.ActivityId));
                })));
            }
        }

        Command saveTeamInfoCommand;

        public Command SaveTeamInfoCommand
        {
            get
            {
                return saveTeamInfoCommand ?? (saveTeamInfoCommand = new Command(async () => await RunServiceCall(async () =>
                {
                    // The local name and the Settings save come before the service call, so a
                    // failing call does not undo the local change.
                    Team.Name = TeamName;
                    Settings.Instance.Save();
                    await TeamsServices.Instance.SetTeamName(Team);
                })));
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
                // As in SupervisorViewModel, a new PhotoGallaryViewModel runs its command at once,
                // here with the Team as the entity.
                return makeEventPhotoCommand ?? (makeEventPhotoCommand = new Command(() => new PhotoGallaryViewModel { GenericEntity = Team }.MakeEventPhotoCommand.Execute(null)));
            }
        }

        Command makePhoneCallCommand;

        public Command MakePhoneCallCommand
        {
            get
            {
                return makePhoneCallCommand ?? (makePhoneCallCommand = new Command(() =>
                {
                    // Looks up the client stored for this team's activity. When none matches, a
                    // new Client supplies the number instead and the tel: URI is still opened.
                    var client = Settings.Instance.Clients.FirstOrDefault(c => c.ActivityId == Team.ActivityId) ?? new Client();
                    Device.OpenUri(new Uri("tel:" + client.SupervisorTelephoneNumber));
                }));
            }
        }

        Command openPhotoAlbumCommand;

        public Command OpenPhotoAlbumCommand
        {
            get
            {
                return openPhotoAlbumCommand ?? (openPhotoAlbumCommand = new Command(async () => await Application.Current.MainPage.Navigation.PushAsync(new PhotoGallery(Team, false))));
            }
        }

        Command openHomePageCommand;

        public Command OpenHomePageCommand
        {
            get
            {
                return openHomePageCommand ?? (openHomePageCommand = new Command(() => Device.OpenUri(new Uri("https://www.zomerdag-uitjes.example"))));
            }
        }
    }
}
