/*
 * Tests a team member's photo gallery: the number of tiles and their grid cells, whether a new
 * photo reaches the service in one or two resolutions depending on the connection, how TeamPhoto
 * sorts, and the path from a tapped tile to PhotoDetail and a report. PhotosOnTheService fills the
 * service data passed to TestHost.Reset with photo entries and their JPEG files. TeamGallery signs
 * in as a team member and returns the gallery only after its first load has finished. Results on
 * the service side are read back with TestHost.Data.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GaltaRo.Host;
using GaltaRo.Shared;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace GaltaRo.Tests
{
    /// <summary>
    /// The photo gallery, a photo's detail and reporting it.
    /// </summary>
    public class GalleryTests
    {
        /// <summary>
        /// The service holds count photos of activity 1001, taken at 52.0 + id / 100, 5.0.
        /// </summary>
        static void PhotosOnTheService(JsonNode data, int count)
        {
            // The files go in a photos folder next to TestHost.DataFile, matching the relative
            // path photos/{id}_1.jpg that each entry lists under key 1.
            var folder = Path.Combine(Path.GetDirectoryName(TestHost.DataFile), "photos");
            Directory.CreateDirectory(folder);
            for (var id = 1; id <= count; id++)
            {
                using (var bitmap = new SKBitmap(640, 480))
                using (var file = File.Create(Path.Combine(folder, $"{id}_1.jpg")))
                {
                    bitmap.Erase(SKColors.Olive);
                    bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 80);
                }
                // Latitude is 52 + id / 100.0, so photo 2 lies at 52.02. Dividing by a double
                // keeps the fraction that integer division would drop.
                data["photos"].AsArray().Add(JsonNode.Parse($"{{\"id\": {id}, \"activiteit_id\": 1001, \"team_id\": 1, \"lat\": {52 + id / 100.0}, \"long\": 5.0, \"files\": {{\"1\": \"photos/{id}_1.jpg\"}}}}"));
            }
        }

        static PhotoGallery TeamGallery()
        {
            // The team is stored before sign-in, so 1001 lands on TeamDetailPage, where
            // Fotogalerij opens the gallery.
            Settings.Instance.Team = new Team { TeamId = 1, ActivityId = 1001, Name = "Team 1" };
            TestHost.SignedIn("1001");
            TestHost.Tap(TestHost.Shown<TeamDetailPage>(), "Fotogalerij");
            var gallery = TestHost.Shown<PhotoGallery>();
            // The album is fetched while busy; a user's taps come after it.
            Assert.True(TestHost.Run(() => gallery.ViewModel.IsBusy));
            Assert.True(TestHost.Run(() => !gallery.ViewModel.IsBusy));
            return gallery;
        }

        [Fact]
        public void TheGalleryShowsTheActivitysPhotosThreeToARow()
        {
            TestHost.Reset(data => PhotosOnTheService(data, 4));
            var grid = TestHost.Find<GridView>(TeamGallery());

            // Four photos at three to a row need two rows, and the fourth wraps to column 0.
            Assert.True(TestHost.Run(() => grid.Children.Count == 4));
            Assert.Equal(2, grid.RowDefinitions.Count);
            Assert.Equal(new[] { 0, 1, 2, 0 }, grid.Children.Select(Grid.GetColumn));
        }

        [Fact]
        public void ANewPhotoBecomesATileAndReachesTheServiceInHighResolutionOnlyOnWifi()
        {
            TestHost.Reset();
            var gallery = TeamGallery();
            var grid = TestHost.Find<GridView>(gallery);
            var offMain = new System.Collections.Generic.List<bool>();
            // For each album change, this records whether it happened off the main thread. The
            // single false below shows the tile was added on the main thread.
            gallery.ViewModel.Album.CollectionChanged += (s, e) => offMain.Add(PhoneHost.IsInvokeRequired);

            TestHost.Tap(gallery, "Maak een foto");
            // Before any switch to cellular, the new photo becomes one tile and one service entry
            // holding two files.
            Assert.True(TestHost.Run(() => grid.Children.Count == 1 && TestHost.Data("photos").SingleOrDefault()?["files"].AsObject().Count == 2));
            Assert.Equal(new[] { false }, offMain);

            CrossConnectivity.Current.Connection = ConnectionType.Cellular;
            // The switch starts an upload of waiting thumbnails (none here); let it end first.
            TestHost.Run(() => false, 1);
            TestHost.Tap(gallery, "Maak een foto");
            // On cellular the second photo still becomes a tile and an entry. After waiting, its
            // files map holds a single file.
            Assert.True(TestHost.Run(() => grid.Children.Count == 2 && TestHost.Data("photos").Count == 2));
            TestHost.Run(() => false, 1);
            Assert.Single(TestHost.Data("photos")[1]["files"].AsObject());
        }

        [Fact]
        public void PhotosSortByTheirIdAndANewPhotoIsFoundInItsGallery()
        {
            // TeamPhoto sorts by PhotoId, so 3, 1, 0, 2 becomes 0, 1, 2, 3.
            var photos = new[] { 3, 1, 0, 2 }.Select(id => new TeamPhoto { PhotoId = id }).ToList();
            photos.Sort();
            Assert.Equal(new[] { 0, 1, 2, 3 }, photos.Select(p => p.PhotoId));

            var team = new Team { TeamId = 1, ActivityId = 1001 };
            var taken = team.AddPhoto("a.jpg", "a_thumbnail.jpg", "a_tile.jpg", Location.DefaultLocation);
            team.AddPhoto("b.jpg", "b_thumbnail.jpg", "b_tile.jpg", Location.DefaultLocation);
            // The first photo added sits at index 0, and Remove succeeds with the reference
            // AddPhoto returned.
            Assert.Equal(0, team.PhotoGallery.IndexOf(taken));
            Assert.True(team.PhotoGallery.Remove(taken));
        }

        [Fact]
        public void ATappedTileShowsThePhotoAtItsPlaceAndAReportReachesTheService()
        {
            TestHost.Reset(data => PhotosOnTheService(data, 2));
            PhotoDetail detail = null;
            // The gallery and the detail are opened inside OnADutchPhone; only the report steps
            // run outside it.
            TestHost.OnADutchPhone(() =>
            {
                var grid = TestHost.Find<GridView>(TeamGallery());
                Assert.True(TestHost.Run(() => grid.Children.Count == 2));

                // The first tile is photo 2, the higher id, so its pin must be at 52 + 2 / 100 =
                // 52.02, 5.0.
                TestHost.TapView(grid.Children[0]);
                detail = TestHost.Shown<PhotoDetail>();
                var pin = TestHost.Find<Map>(detail).Pins.Last();
                Assert.Equal(2, detail.ViewModel.AlbumPhoto.PhotoId);
                Assert.Equal(new Position(52.02, 5.0), pin.Position);
            });

            // The report icon is found as the image with one gesture recognizer and the file
            // report_icon.
            TestHost.TapView(TestHost.Find<Image>(detail, i => i.GestureRecognizers.Count == 1 && i.Source is FileImageSource f && f.File == "report_icon"));
            var report = TestHost.Shown<ReportPage>();
            var melden = TestHost.Find<Button>(report, b => b.Text == "Melden");
            var email = TestHost.Find<Entry>(report);
            // Melden stays disabled while the text is not an email address and turns on once it is
            // one.
            email.Text = "geen adres";
            Assert.False(melden.IsEnabled);
            email.Text = "jan@contoso.example";
            Assert.True(melden.IsEnabled);

            TestHost.Tap(report, "Melden");
            // The stored report carries photo id 2 in foto_id and the typed address in melder.
            Assert.True(TestHost.Run(() => TestHost.Data("reports").Count == 1));
            Assert.Equal(2, (int)TestHost.Data("reports")[0]["foto_id"]);
            Assert.Equal("jan@contoso.example", (string)TestHost.Data("reports")[0]["melder"]);
        }
    }
}
