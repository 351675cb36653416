/*
 * Signs in with an activity code as a team member and exercises four screens: the team chooser,
 * the first-visit team settings, the team page and the view of a closed activity. The tests check
 * both the pages shown and the records the service stored. Each test starts from TestHost.Reset,
 * optionally editing the seeded data. The geolocator position override is cleared in finally so
 * that it does not reach other tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GaltaRo.Host;
using GaltaRo.Shared;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace GaltaRo.Tests
{
    /// <summary>
    /// A team member chooses a team and uses the team page.
    /// </summary>
    public class TeamTests
    {
        [Fact]
        public void TheChooserListsTheActivitysTeamsAndOpensTheOneTapped()
        {
            // With a second team for activity 1001 the chooser lists two teams. The extra Run with
            // a false condition gives the host a moment to navigate before the test checks that
            // the chooser is still current.
            TestHost.Reset(data => data["teams"].AsArray().Add(JsonNode.Parse("{\"id\": 2, \"activiteit_id\": 1001, \"naam\": \"Team 2\", \"foto_id\": 0}")));
            TestHost.SignedIn("1001");
            var chooser = TestHost.Shown<MainUserPage>();
            Assert.True(TestHost.Run(() => chooser.ViewModel.Teams.Count == 2));
            TestHost.Run(() => false, 1);
            Assert.Same(chooser, PhoneHost.CurrentPage);

            // Tapping row 1 selects the added team, which becomes Settings.Instance.Team when the
            // settings page opens.
            TestHost.OnMain(() => TestHost.Find<ListView>(chooser).NotifyRowTapped(1));

            TestHost.Shown<TeamSettingsPage>();
            Assert.Equal("Team 2", Settings.Instance.Team.Name);

            // A closed activity without teams has none to open: the chooser stays, without an error.
            TestHost.Reset(data => data["activities"][1]["expired"] = true);
            TestHost.SignedIn("1002");
            chooser = TestHost.Shown<MainUserPage>();
            var errors = new System.Collections.Generic.List<Exception>();
            // Exceptions reported by view models are collected during the refresh to show that an
            // empty team list raises none. Unsubscribing before the assertions keeps this
            // subscriber out of later tests.
            MessagingCenter.Subscribe<BaseViewModel, Exception>(errors, Messages.ExceptionOccurred, (vm, e) => errors.Add(e));
            Assert.True(TestHost.Run(() => chooser.ViewModel.IsExpired && !chooser.ViewModel.IsBusy));
            // The old collection reference lets the wait tell that the fetch replaced the list.
            var teams = chooser.ViewModel.Teams;
            TestHost.OnMain(() => chooser.ViewModel.FetchTeamItemsCommand.Execute(null));
            Assert.True(TestHost.Run(() => chooser.ViewModel.Teams != teams && !chooser.ViewModel.IsBusy));
            MessagingCenter.Unsubscribe<BaseViewModel, Exception>(errors, Messages.ExceptionOccurred);
            Assert.Empty(errors);
            Assert.Same(chooser, PhoneHost.CurrentPage);
        }

        [Fact]
        public void TheFirstVisitNamesTheTeamAndTheTeamPageSendsPhotosSharesAndCalls()
        {
            TestHost.Reset();
            // The fixed position becomes the location stored on saving, checked as latitude 52.37
            // below.
            CrossGeolocator.Current.CurrentPosition = new Position(52.37, 4.89);
            try
            {
                TestHost.SignedIn("1001");
                var settings = TestHost.Shown<TeamSettingsPage>();
                var team = settings.ViewModel.Team;
                // Text typed into the page's only Entry is the team name that Opslaan saves.
                TestHost.Find<Entry>(settings).Text = "De Winnaars";
                // The team photo id lands on the team record, and both thumbnail and title images
                // are written under Keys.BasePath.
                TestHost.OnMain(() => settings.ViewModel.MakeTeamPhotoCommand.Execute(null));
                Assert.True(TestHost.Run(() => (int)TestHost.Data("teams")[0]["foto_id"] != 0));
                Assert.Equal(team.Photo.PhotoId, (int)TestHost.Data("teams")[0]["foto_id"]);
                Assert.True(File.Exists(Path.Combine(Keys.BasePath, team.Photo.ThumbnailPath)));
                Assert.True(File.Exists(Path.Combine(Keys.BasePath, team.Photo.TitlePath)));

                TestHost.Tap(settings, "Opslaan");
                var page = TestHost.Shown<TeamDetailPage>();
                // One save stores the new name and sends exactly one location.
                Assert.True(TestHost.Run(() => (string)TestHost.Data("teams")[0]["naam"] == "De Winnaars" && TestHost.Data("locations").Count == 1));
                Assert.Equal(52.37, (double)TestHost.Data("locations").Single()["lat"]);

                TestHost.Tap(page, "Maak een foto");
                Assert.True(TestHost.Run(() => TestHost.Data("photos").Count == 2));
                Assert.Equal(2, team.PhotoGallery.Count);

                // Calling the supervisor opens a tel URI with the number also seen on the
                // supervisor's client page.
                TestHost.Tap(page, "Bel de begeleider");
                Assert.True(TestHost.Run(() => PhoneHost.OpenedUris.Any()));
                Assert.Equal("tel:0612345678", PhoneHost.OpenedUris.Single().ToString());

                // The share page loads a web address whose u parameter is the URL-encoded album
                // address, ending in activity id 1001.
                TestHost.Tap(page, "Share on Facebook");
                var share = TestHost.Shown<SharePage>();
                Assert.EndsWith("u=https%3A%2F%2Ffotos.zomerdag-uitjes.example%2Falbum%2F1001", ((UrlWebViewSource)TestHost.Find<WebViewer>(share).Source).Url);
            }
            finally
            {
                CrossGeolocator.Current.CurrentPosition = null;
            }
        }

        [Fact]
        public void AClosedActivityShowsTheClosedViewWithThePhotosAndTheHomePage()
        {
            TestHost.Reset(data => data["activities"][0]["expired"] = true);
            // Presetting the team skips the chooser and settings, so signing in lands directly on
            // the team page.
            Settings.Instance.Team = new Team { TeamId = 1, ActivityId = 1001, Name = "Team 1" };
            TestHost.SignedIn("1001");
            var page = TestHost.Shown<TeamDetailPage>();
            Assert.True(page.ViewModel.IsExpired);
            Assert.False(TestHost.Find<Button>(page, b => b.Text == "Maak een foto").IsVisible);

            TestHost.Tap(page, "www.zomerdag-uitjes.example");
            Assert.True(TestHost.Run(() => PhoneHost.OpenedUris.Any()));
            Assert.Equal("https://www.zomerdag-uitjes.example/", PhoneHost.OpenedUris.Single().ToString());

            // The photos button opens the gallery, again without a take-photo button.
            TestHost.Tap(page, "BEKIJK DE FOTO'S");
            Assert.False(TestHost.Find<Button>(TestHost.Shown<PhotoGallery>(), b => b.Text == "Maak een foto").IsVisible);
        }
    }
}
