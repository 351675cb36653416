/*
 * Root master-detail page. The detail is a navigation page whose start page depends on
 * Settings.Instance, and the master is MenuPage.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class MainPage : MasterDetailPage
    {
        private NavigationPage mainPage;

        public MainPage()
        {
            Title = "";
            
            // The checks run in order: a supervisor gets SupervisorMainPage even when a Team is
            // set, and only after that does a set Team open its detail page.
            if (Settings.Instance.User.IsSupervisor)
            {
                this.mainPage = new SupervisorMainPage().WithinNavigationPage();
            }
            else if (Settings.Instance.Team != null)
            {
                this.mainPage = new TeamDetailPage(Settings.Instance.Team).WithinNavigationPage();
            }
            else
            {
                this.mainPage = new MainUserPage().WithinNavigationPage();
            }

            this.Master = new MenuPage();
            this.Detail = this.mainPage;
        }
    }

}
