/*
 * Drives the supervisor screens through TestHost against seeded data. Each test resets the data
 * and signs in with a supervisor code. It then waits for pages and view models to settle, taps
 * buttons or runs commands, and checks both the UI state and the records the service stored. Jpeg
 * and WithLibraryPhoto write real image files, so photo picks and thumbnails have something to
 * read. ContosoPage is the shared way into the first client's page. The media and connectivity
 * plugins are static and shared, so the tests restore every override they make.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GaltaRo.Host;
using GaltaRo.Shared;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Media;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace GaltaRo.Tests
{
    /// <summary>
    /// A supervisor's clients of today, a client's page, its teams and activity.
    /// </summary>
    public class SupervisorTests
    {
        /// <summary>
        /// Writes an 800 by 600 single-colour JPEG at quality 80 to path, replacing any file
        /// already there; only a decodable image is needed.
        /// </summary>
        static void Jpeg(string path)
        {
            using (var bitmap = new SKBitmap(800, 600))
            using (var file = File.Create(path))
            {
                // Erase fills every pixel, so the encoded image has defined content.
                bitmap.Erase(SKColors.Teal);
                bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 80);
            }
        }

        /// <summary>
        /// Runs the picks with one photo in the phone's library.
        /// </summary>
        static void WithLibraryPhoto(System.Action pick)
        {
            // The library folder is resolved through "..", which makes it a sibling of the app
            // folder rather than a folder inside it.
            var library = Path.Combine(TestHost.AppFolder, "..", "library");
            Directory.CreateDirectory(library);
            Jpeg(Path.Combine(library, "uitje.jpg"));
            // Pointing the media plugin at this folder is what gives an album pick a photo to
            // return.
            CrossMedia.Current.PhotoLibraryFolder = library;
            try
            {
                pick();
            }
            finally
            {
                // Reset in finally so that a failing pick does not leave later tests picking from
                // this folder.
                CrossMedia.Current.PhotoLibraryFolder = null;
            }
        }

        /// <summary>
        /// Signs in as supervisor 7001 and opens the first listed client; the seeded data must give
        /// that supervisor exactly two clients today.
        /// </summary>
        static SupervisorClientPage ContosoPage()
        {
            TestHost.SignedIn("7001");
            var main = TestHost.Shown<SupervisorMainPage>();
            // The list ignores taps while busy.
            Assert.True(TestHost.Run(() => main.ViewModel.Clients.Count == 2 && !main.ViewModel.IsBusy));
            // Row 0 is the first client in the order that TodaysClientsAreListedWithTheirPhotos
            // checks.
            TestHost.OnMain(() => TestHost.Find<ListView>(main).NotifyRowTapped(0));
            return TestHost.Shown<SupervisorClientPage>();
        }

        [Fact]
        public void TodaysClientsAreListedWithTheirPhotos()
        {
            // The seed adds photo 5 with its file for activity 1002 and links it as activity index
            // 1's foto_id. It also adds a third activity for supervisor 7001 dated in the past.
            TestHost.Reset(data =>
            {
                Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(TestHost.DataFile), "photos"));
                Jpeg(Path.Combine(Path.GetDirectoryName(TestHost.DataFile), "photos", "5_1.jpg"));
                data["photos"].AsArray().Add(JsonNode.Parse("{\"id\": 5, \"activiteit_id\": 1002, \"team_id\": 0, \"lat\": 52, \"long\": 5, \"files\": {\"1\": \"photos/5_1.jpg\"}}"));
                data["activities"][1]["foto_id"] = 5;
                data["activities"].AsArray().Add(JsonNode.Parse("{\"id\": 1003, \"supervisor\": \"7001\", \"relatie_id\": \"503\", \"relatie_naam\": \"Gisteren BV\", \"datum\": \"2000-01-01\", \"expired\": false, \"foto_id\": 0}"));
            });
            TestHost.SignedIn("7001");
            var page = TestHost.Shown<SupervisorMainPage>();

            // Only two clients appear although three activities belong to 7001, so the past-dated
            // activity added above is left out.
            Assert.True(TestHost.Run(() => page.ViewModel.Clients.Count == 2));
            Assert.Equal(new[] { "Contoso BV", "Fabrikam NV" }, page.ViewModel.Clients.Select(c => c.Name));
            // The first client has no linked photo. The second client's linked photo must exist as
            // a thumbnail file under Keys.BasePath.
            Assert.False(page.ViewModel.Clients[0].Photo.IsAvailable);
            Assert.True(File.Exists(Path.Combine(Keys.BasePath, page.ViewModel.Clients[1].Photo.ThumbnailPath)));
        }

        [Fact]
        public void TheClientPageShowsTheClientAndItsPhotoReachesTheService()
        {
            TestHost.Reset();
            var page = ContosoPage();
            // The login code shown is 1001, the same code a team member signs in with in
            // TeamTests.
            Assert.NotNull(TestHost.Find<Button>(page, b => b.Text == "Logincode: 1001"));
            Assert.True(TestHost.Run(() => page.ViewModel.Client.SupervisorTelephoneNumber == "0612345678"));

            // Taking the customer photo must store a non-zero photo id on the activity record, and
            // the same id must reach the view model's client.
            TestHost.OnMain(() => page.ViewModel.MakeCustomerPhotoCommand.Execute(null));
            Assert.True(TestHost.Run(() => (int)TestHost.Data("activities")[0]["foto_id"] != 0));
            Assert.Equal(page.ViewModel.Client.Photo.PhotoId, (int)TestHost.Data("activities")[0]["foto_id"]);

            // An album pick adds a second photo record. Both gallery entries carry the client's
            // name as TeamName, so client photos are labelled with the client rather than with a
            // team.
            WithLibraryPhoto(() =>
            {
                TestHost.Tap(page, "Kies foto uit album");
                Assert.True(TestHost.Run(() => TestHost.Data("photos").Count == 2));
                Assert.Equal(2, page.ViewModel.Client.PhotoGallery.Count);
                Assert.All(page.ViewModel.Client.PhotoGallery, p => Assert.Equal("Contoso BV", p.TeamName));
            });
        }

        [Fact]
        public void TeamsAreListedAddedAndShownAtTheirLastLocation()
        {
            // One location record for team 1 gives the detail map a last position to pin.
            TestHost.Reset(data => data["locations"].AsArray().Add(JsonNode.Parse("{\"team_id\": 1, \"lat\": 52.5, \"long\": 4.5, \"tijd\": \"2026-12-14T10:00:00\"}")));
            TestHost.Tap(ContosoPage(), "Teams");
            var teams = TestHost.Shown<SupervisorTeamsPage>();
            Assert.True(TestHost.Run(() => teams.ViewModel.Teams.Count == 1 && teams.ViewModel.IsNotRemoteRefresh));

            var add = TestHost.Find<Button>(teams, b => b.Text == "Team toevoegen");
            // A null connection makes the network unreachable, and the add button must follow
            // IsNetworkReachable both when it is lost and when it comes back.
            CrossConnectivity.Current.Connection = null;
            Assert.True(TestHost.Run(() => !teams.ViewModel.IsNetworkReachable));
            Assert.False(add.IsEnabled);
            CrossConnectivity.Current.Connection = ConnectionType.WiFi;
            Assert.True(TestHost.Run(() => add.IsEnabled));

            // The add button and the Toevoegen toolbar item both add a team. The stored names Team
            // 2 and Team 3 follow the team count.
            TestHost.Tap(teams, "Team toevoegen");
            Assert.True(TestHost.Run(() => teams.ViewModel.Teams.Count == 2 && !teams.ViewModel.IsBusy));
            Assert.Equal("Team 2", (string)TestHost.Data("teams")[1]["naam"]);

            Assert.Equal(new[] { "...", "Toevoegen" }, teams.ToolbarItems.Select(t => t.Text));
            // A toolbar tap is simulated by activating the item through IMenuItemController.
            TestHost.OnMain(() => ((IMenuItemController)teams.ToolbarItems[1]).Activate());
            Assert.True(TestHost.Run(() => teams.ViewModel.Teams.Count == 3 && !teams.ViewModel.IsBusy));
            Assert.Equal("Team 3", (string)TestHost.Data("teams")[2]["naam"]);

            // On a Dutch phone the team detail shows a map with a single pin labelled with the
            // team name, placed at the seeded position 52.5, 4.5.
            TestHost.OnADutchPhone(() =>
            {
                TestHost.OnMain(() => TestHost.Find<ListView>(teams).NotifyRowTapped(0));
                var map = TestHost.Find<Map>(TestHost.Shown<SupervisorTeamDetail>());
                Assert.True(TestHost.Run(() => map.Pins.Count == 1 && map.Pins[0].Label == "Team 1"));
                Assert.Equal(new Position(52.5, 4.5), map.Pins.Single().Position);
            });
        }

        [Fact]
        public void ClosingFromTheMenuExpiresTheActivityAndHerOpenenOpensIt()
        {
            TestHost.Reset();
            var page = ContosoPage();
            // The reopen button stays hidden while the activity is open.
            var reOpen = TestHost.Find<Button>(page, b => b.Text == "Her-openen");
            Assert.False(reOpen.IsVisible);

            // Closing from the menu asks for confirmation first; the recorded alert text shows
            // that the prompt appeared. After that, the activity is stored as expired and the
            // gallery button becomes visible.
            TestHost.Menu(page, "Activiteit afsluiten");
            Assert.True(TestHost.Run(() => reOpen.IsVisible));
            Assert.Contains("Weet u het zeker?: Weet u zeker dat u de activiteit wilt afsluiten?", PhoneHost.Alerts);
            Assert.True((bool)TestHost.Data("activities")[0]["expired"]);
            Assert.True(TestHost.Find<Button>(page, b => b.Text == "Fotogalerij").IsVisible);
            // This photo command runs on the closed activity, yet this page's gallery is later
            // expected to stay empty.
            TestHost.OnMain(() => page.ViewModel.MakeEventPhotoCommand.Execute(null));
            TestHost.Tap(page, "Fotogalerij");
            var gallery = TestHost.Shown<PhotoGallery>();
            Assert.True(TestHost.Run(() => !gallery.ViewModel.IsBusy));
            // The gallery of a closed activity offers no way to take a new photo.
            Assert.False(TestHost.Find<Button>(gallery, b => b.Text == "Maak een foto").IsVisible);

            // The other client of today is still open and takes photos for its own activity.
            var main = (SupervisorMainPage)page.Navigation.NavigationStack[0];
            // Keeping the old collection lets the wait detect that returning to the root reloaded
            // the list as a new collection.
            var clients = main.ViewModel.Clients;
            TestHost.OnMain(() => page.Navigation.PopToRootAsync());
            Assert.True(TestHost.Run(() => main.ViewModel.Clients != clients && main.ViewModel.IsNotRemoteRefresh && !main.ViewModel.IsBusy));
            // Row 1 is the other client, whose activity 1002 is still open.
            TestHost.OnMain(() => TestHost.Find<ListView>(main).NotifyRowTapped(1));
            var other = TestHost.Shown<SupervisorClientPage>();
            Assert.Equal(1002, other.ViewModel.Client.ActivityId);
            WithLibraryPhoto(() =>
            {
                // Taking a photo and picking one from the album give two photo records. All photos
                // must belong to activity 1002 and none to the closed one.
                TestHost.Tap(other, "Maak een foto");
                TestHost.Tap(other, "Kies foto uit album");
                Assert.True(TestHost.Run(() => TestHost.Data("photos").Count == 2 && !other.ViewModel.IsBusy));
            });
            Assert.All(TestHost.Data("photos"), p => Assert.Equal(1002, (int)p["activiteit_id"]));
            Assert.Empty(page.ViewModel.Client.PhotoGallery);

            // Reopening hides the button again and clears expired on the stored activity.
            TestHost.Tap(page, "Her-openen");
            Assert.True(TestHost.Run(() => !reOpen.IsVisible));
            Assert.False((bool)TestHost.Data("activities")[0]["expired"]);
        }
    }
}
