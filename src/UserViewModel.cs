/*
 * Lists the teams of the signed-in activity for a team member and loads them as soon as the view
 * model is constructed. The stored user's Code is parsed as the activity id, so it must be an
 * integer. The result replaces Teams, and NoData is set true for an empty list.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    /// <summary>
    /// The teams of the signed-in activity, for a team member to choose from. A team member's
    /// code is the activity id.
    /// </summary>
    public class UserViewModel : BaseViewModel
    {
        Collection<Team> _teams = new Collection<Team>();
        bool _noData;

        public UserViewModel()
        {
            // Execute does not wait for the async work, so the constructor returns before Teams is
            // filled. Settings.Instance.User must already be set when the constructor runs.
            FetchTeamItemsCommand.Execute(null);
        }

        public Collection<Team> Teams
        {
            get { return _teams; }
            set { SetPropertyChanged(ref _teams, value); }
        }

        public bool NoData
        {
            get { return _noData; }
            set { SetPropertyChanged(ref _noData, value); }
        }

        Command fetchTeamItemsCommand;

        public Command FetchTeamItemsCommand
        {
            get
            {
                return fetchTeamItemsCommand ?? (fetchTeamItemsCommand = new Command(async () => await ExecuteFetchTeamItemsCommand()));
            }
        }

        Task ExecuteFetchTeamItemsCommand()
        {
            return RunServiceCall(async () =>
            {
                var teams = await TeamsServices.Instance.GetTeamsByActivityId(int.Parse(Settings.Instance.User.Code));
                NoData = teams.Count == 0;
                Teams = teams;
            });
        }
    }
}
