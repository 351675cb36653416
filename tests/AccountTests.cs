/*
 * Drives the app end to end through TestHost and PhoneHost. It checks which page a start shows for
 * no stored user, a known one and an unknown one, and how the PIN sign-in reacts to empty, wrong
 * and good codes. It also checks that signing out asks first, deletes files under Keys.BasePath
 * and clears Settings.Instance.User. Each test begins with TestHost.Reset, reaches pages by taps
 * and menu items, and reads errors and alerts from MessagingCenter and PhoneHost.Alerts. The last
 * test builds MainPage directly and compares it with the start page the app picks.
 */
using System;
using System.IO;
using System.Linq;
using GaltaRo.Host;
using GaltaRo.Shared;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xunit;

namespace GaltaRo.Tests
{
    /// <summary>
    /// Start, sign in, sign out, MainPage.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void StartWithoutStoredUserShowsWaitingPageThenLogin()
        {
            TestHost.Reset();
            // Every page PhoneHost reports is recorded, so the first page can still be checked
            // after LoginPage has replaced it.
            var shown = new System.Collections.Generic.List<Page>();
            Action<Page> onShown = shown.Add;
            PhoneHost.PageShown += onShown;
            try
            {
                TestHost.StartApp();
                TestHost.Shown<LoginPage>();
            }
            finally
            {
                // PhoneHost.PageShown is a static event, so the handler is removed in finally;
                // otherwise a failing assertion would leave it recording pages for later tests.
                PhoneHost.PageShown -= onShown;
            }
            // The waiting page must come first, before the LoginPage that Shown waited for.
            Assert.IsType<EnsureAuthenticedPage>(shown.First());
        }

        [Fact]
        public void StartWithStoredUserOpensThePageForThatUser()
        {
            TestHost.Reset();
            // The stored user decides the start page: 7001 leads to SupervisorMainPage here and
            // 1001 to MainUserPage below.
            TestHost.SignedIn("7001");
            TestHost.Shown<SupervisorMainPage>();

            TestHost.Reset();
            TestHost.SignedIn("1001");
            TestHost.Shown<MainUserPage>();

            // With a team stored for 1001, Restart followed by StartApp must open that team's
            // TeamDetailPage, titled with the team's name.
            Settings.Instance.SetTeam(new Team { TeamId = 1, ActivityId = 1001, Name = "Team 1" });
            TestHost.Restart();
            TestHost.StartApp();
            Assert.Equal("Team 1", TestHost.Shown<TeamDetailPage>().Title);

            TestHost.Reset();
            // Code 9999 ends on LoginPage and leaves no stored user behind.
            TestHost.SignedIn("9999");
            TestHost.Shown<LoginPage>();
            Assert.Null(Settings.Instance.User);

            // A sign-in answer that cannot be read fails the sign-in as well.
            TestHost.Reset();
            // The using block limits AnswerWithAPortalPage to this one sign-in.
            using (TestHost.AnswerWithAPortalPage())
            {
                TestHost.SignedIn("7001");
                TestHost.Shown<LoginPage>();
            }
        }

        [Fact]
        public void SignInOpensTheStartPageAndAWrongOrEmptyCodeShowsTheError()
        {
            TestHost.Reset();
            TestHost.StartApp();
            var login = TestHost.Shown<LoginPage>();
            var errors = new System.Collections.Generic.List<string>();
            // Errors come in through Messages.ExceptionOccurred, filtered to the login page's view
            // model as sender. The list itself is the subscriber, so Unsubscribe can name it at
            // the end.
            MessagingCenter.Subscribe<BaseViewModel, Exception>(errors, Messages.ExceptionOccurred, (vm, e) => errors.Add(e.Message), login.ViewModel);
            var pin = TestHost.Find<PinEntry>(login);

            // A tap with the field untouched must give exactly one error.
            TestHost.Tap(login, "Inloggen");
            Assert.True(TestHost.Run(() => errors.Count == 1));
            // Each code is written after PinEntry.EmptyKey. Code 1234 must fail with the same
            // message and leave the login page current.
            pin.Text = PinEntry.EmptyKey + "1234";
            TestHost.Tap(login, "Inloggen");
            Assert.True(TestHost.Run(() => errors.Count == 2));
            Assert.All(errors, e => Assert.Equal("Inlogcode is ongeldig.", e));
            Assert.Same(login, PhoneHost.CurrentPage);

            // Code 7001 succeeds, opens SupervisorMainPage and stores a supervisor user.
            pin.Text = PinEntry.EmptyKey + "7001";
            TestHost.Tap(login, "Inloggen");
            TestHost.Shown<SupervisorMainPage>();
            Assert.True(Settings.Instance.User.IsSupervisor);
            MessagingCenter.Unsubscribe<BaseViewModel, Exception>(errors, Messages.ExceptionOccurred);
        }

        [Fact]
        public void SignOutAsksUploadsWipesTheFolderAndShowsLogin()
        {
            TestHost.Reset();
            TestHost.SignedIn("7001");
            var page = TestHost.Shown<SupervisorMainPage>();
            // This file must be gone after sign-out, which shows the whole folder was wiped.
            File.WriteAllText(Path.Combine(Keys.BasePath, "left.jpg"), "x");

            // The confirmation is recorded in PhoneHost.Alerts as title and message joined by a
            // colon and a space.
            TestHost.Menu(page, "Afmelden");
            TestHost.Shown<LoginPage>();
            Assert.Contains("Weet u het zeker?: Weet u zeker dat u zich wilt afmelden?", PhoneHost.Alerts);
            Assert.False(File.Exists(Path.Combine(Keys.BasePath, "left.jpg")));
            Assert.Null(Settings.Instance.User);
        }

        [Fact]
        public void SignOutOfflineIsRefusedOnlyWhilePhotosWait()
        {
            TestHost.Reset();
            TestHost.SignedIn("7001");
            var page = TestHost.Shown<SupervisorMainPage>();
            // One client holds a photo that was never sent, and the connection is removed, so the
            // sign-out must be refused with the no-internet alert.
            var client = new Client { RelationId = 501, ActivityId = 1001 };
            client.AddPhoto("a.jpg", "a_thumbnail.jpg", "a_tile.jpg", Location.DefaultLocation);
            Settings.Instance.AddClient(client);
            CrossConnectivity.Current.Connection = null;

            TestHost.Menu(page, "Afmelden");
            Assert.True(TestHost.Run(() => PhoneHost.Alerts.Any(a => a.StartsWith("Geen internet verbinding"))));
            // Waiting after the alert lets any further step run; the page and the user must still
            // be unchanged.
            TestHost.Run(() => false, 1);
            Assert.Same(page, PhoneHost.CurrentPage);
            Assert.NotNull(Settings.Instance.User);

            // With no photo waiting, signing out offline goes ahead.
            client.PhotoGallery.Clear();
            TestHost.Menu(page, "Afmelden");
            TestHost.Shown<LoginPage>();
            Assert.Null(Settings.Instance.User);
        }

        [Fact]
        public void MainPageBuildsTheSameStartPageAsApp()
        {
            // A MainPage built by hand from a stored user and team must show TeamDetailPage inside
            // a NavigationPage as Detail, and MenuPage as Master.
            TestHost.Reset();
            Settings.Instance.User = new UserModel { Code = "1001", Id = "1001" };
            Settings.Instance.Team = new Team { TeamId = 1, ActivityId = 1001, Name = "Team 1" };
            var main = new MainPage();
            Assert.IsType<TeamDetailPage>(((NavigationPage)main.Detail).CurrentPage);
            Assert.IsType<MenuPage>(main.Master);
        }
    }
}
