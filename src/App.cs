/*
 * Chooses the starting page by checking the stored user against the service. The constructor shows
 * a waiting page and calls EnsureAuthenticated, which reports the result through MessagingCenter
 * as AuthenticationComplete or AuthenticationFailed. The handlers subscribed in OnStart and
 * OnResume then switch MainPage to the user's main flow or to the login page, and OnSleep removes
 * those handlers. Keys holds the API key, header names and service URLs that the request code
 * uses.
 */
using System;

using Xamarin.Forms;

namespace GaltaRo.Shared
{
	public class App : Application
    {
        /// <summary>
        /// The cast assumes the running Application is this class.
        /// </summary>
        public static App Current
        {
            get { return (App)Application.Current; }
        }
        
        public App()
		{
            // The root page of your application
			MainPage = new EnsureAuthenticedPage();

            EnsureAuthenticated();
		}

		protected override void OnSleep()
		{
			// Unsubscribing on sleep pairs with the subscriptions made in OnResume, so a sleep and
			// resume cycle does not leave two handlers that each replace MainPage.
			MessagingCenter.Unsubscribe<App>(this, Messages.AuthenticationComplete);
			MessagingCenter.Unsubscribe<App>(this, Messages.AuthenticationFailed);
			base.OnSleep();
		}

		protected override void OnStart()
		{
			MessagingCenter.Subscribe<App>(this, Messages.AuthenticationComplete, sender => {
				OnAuthenticated();
			});
			
			MessagingCenter.Subscribe<App>(this, Messages.AuthenticationFailed, sender => {
				StartRegistrationFlow();
			});
			base.OnStart();
		}

		protected override void OnResume()
		{
			MessagingCenter.Subscribe<App>(this, Messages.AuthenticationComplete, sender =>
			{
				OnAuthenticated();
			});

			MessagingCenter.Subscribe<App>(this, Messages.AuthenticationFailed, sender =>
			{
				StartRegistrationFlow();
			});
			base.OnResume();
		}

		public void EnsureAuthenticated()
		{

            if (Settings.Instance.User == null)
            {
                // The send is posted to the main thread because the handlers replace MainPage.
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<App>(this, Messages.AuthenticationFailed));
                return;
            }
            // ContinueWith may run on a thread-pool thread, so each message below is posted back
            // to the main thread.
            UsermodelServices.Instance.Login(Settings.Instance.User.Code).ContinueWith(a => 
			{
                // Only a login that ran to completion has a result; a faulted or cancelled one
                // counts as a failed login.
                if (a.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                {
                    // The stored user is replaced and saved even when the login returns null, so a
                    // null result clears the saved user and the next start fails straight away.
                    Settings.Instance.User = a.Result;
                    Settings.Instance.Save();

                    if (Settings.Instance.User != null)
                        Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<App>(this, Messages.AuthenticationComplete));
                    else
                        Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<App>(this, Messages.AuthenticationFailed));
                }
                else
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<App>(this, Messages.AuthenticationFailed));
			});
		}


		private void OnAuthenticated()
		{
            StartMainFlow();
		}

        /// <summary>
        /// Supervisor status takes precedence over a team assignment. Pages in this flow are
        /// wrapped in a navigation page, but the login page is not.
        /// </summary>
        private void StartMainFlow()
        {
            // If we are a supervisor then go to supervisormainpage
            if (Settings.Instance.User.IsSupervisor)
                MainPage = new SupervisorMainPage().WithinNavigationPage();
            else
            {
                // If team is assigned go to pictures directly, else go to gridpage
                if (Settings.Instance.Team != null)
                    MainPage = new TeamDetailPage(Settings.Instance.Team).WithinNavigationPage();
                else
                    MainPage = new MainUserPage().WithinNavigationPage();
            }
        }
        private void StartRegistrationFlow()
		{
            // If login fails the loginpage is shown
			MainPage = new LoginPage();
		}
	}

	public class Keys
	{
        // View folder location
        public static readonly string BasePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);      // Documents folder

        // Key for insights
        public static readonly string InsightsApiKey = "YOUR_INSIGHTS_API_KEY";

        // Key for Rest api
        public static readonly string ApiKey = "YOUR_API_KEY";

        // URL of the service that brings mobile support         
        public static string ApplicationMobileService = Environment.GetEnvironmentVariable("GALTARO_SERVICE_HOST") ?? "api.eventservice.example";
        /// <summary>
        /// A non-numeric GALTARO_SERVICE_PORT makes int.Parse throw when Keys is first initialized.
        /// </summary>
        public static int ApplicationMobileServicePort = int.Parse(Environment.GetEnvironmentVariable("GALTARO_SERVICE_PORT") ?? "443");
        public static string ApplicationMobileServiceScheme = Environment.GetEnvironmentVariable("GALTARO_SERVICE_SCHEME") ?? "https";
        public static string ApplicationMobileServicePath = "/v1";
        public static string ApplicationMobileServiceAuthenticateURL = $"{ApplicationMobileServiceScheme}://{ApplicationMobileService}:{ApplicationMobileServicePort}{ApplicationMobileServicePath}/Autenticate";
        public static string ApplicationMobileServiceTeamURL = $"{ApplicationMobileServiceScheme}://{ApplicationMobileService}:{ApplicationMobileServicePort}{ApplicationMobileServicePath}/Teams";
        public static string ApplicationMobileServicePhotoAlbumURL = $"{ApplicationMobileServiceScheme}://{ApplicationMobileService}:{ApplicationMobileServicePort}{ApplicationMobileServicePath}/Album";
        public static string ApplicationMobileServiceCustomerURL = $"{ApplicationMobileServiceScheme}://{ApplicationMobileService}:{ApplicationMobileServicePort}{ApplicationMobileServicePath}/Klanten";
        public static string ApplicationMobileServiceSupervisorURL = $"{ApplicationMobileServiceScheme}://{ApplicationMobileService}:{ApplicationMobileServicePort}{ApplicationMobileServicePath}/Supervisor";

        /// <summary>
        /// These are the header names ApiUtils uses to send the key code and the request hash.
        /// </summary>
        public static readonly string PublicHeader = "X-Public";
        public static readonly string HashHeader = "X-Hash";
    }
}
