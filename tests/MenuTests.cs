/*
 * Covers menu actions of a signed-in user: uploading waiting photos on wifi, or after asking first
 * on cellular; the automatic thumbnail upload when the connection turns to cellular; a team photo
 * that is sent only once; and the stopwatch page. SupervisorWithWaitingPhotos signs in as
 * supervisor and waits until today's two clients are listed. It then stores two clients, each
 * holding one photo taken through CameraService, so UploadServices has two photos to send.
 * Connection changes go through CrossConnectivity.Current.Connection, and what reached the service
 * is read with TestHost.Data.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GaltaRo.Host;
using GaltaRo.Shared;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace GaltaRo.Tests
{
    /// <summary>
    /// Upload photos and the stopwatch, from the menu.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// A supervisor whose two clients each hold a photo taken offline, not yet sent.
        /// </summary>
        static SupervisorMainPage SupervisorWithWaitingPhotos()
        {
            TestHost.SignedIn("7001");
            var page = TestHost.Shown<SupervisorMainPage>();
            // Once today's clients are listed, the page has subscribed to the upload messages.
            Assert.True(TestHost.Run(() => page.ViewModel.Clients.Count == 2));
            // The two clients have different activities, 1001 and 1002, so each sent photo can be
            // traced back to its client by activiteit_id.
            foreach (var client in new[] { new Client { RelationId = 501, ActivityId = 1001 }, new Client { RelationId = 502, ActivityId = 1002 } })
            {
                // Result blocks on the camera task. The thumbnail and the tile are both made from
                // that same file.
                var path = CameraService.TakePhoto().Result;
                client.AddPhoto(path, PhotoAlbumServices.Instance.CreateThumbnailPhoto(path), PhotoAlbumServices.Instance.CreateTilePhoto(path), Location.DefaultLocation);
                Settings.Instance.AddClient(client);
            }
            return page;
        }

        [Fact]
        public void UploadSendsEveryClientsPhotosInBothResolutions()
        {
            TestHost.Reset();
            var page = SupervisorWithWaitingPhotos();
            // NumberOfPhotos counts both waiting photos before anything is sent.
            Assert.Equal(2, UploadServices.Instance.NumberOfPhotos());

            TestHost.Menu(page, "Upload foto's");

            // The upload counts as done only when every photo of every client is marked sent in
            // both high and low resolution. After that, each service entry has two files and
            // nothing waits.
            Assert.True(TestHost.Run(() => Settings.Instance.Clients.All(c => c.PhotoGallery.All(p => p.HiResSendedToServer && p.LoResSendedToServer))));
            Assert.Equal(new[] { 1001, 1002 }, TestHost.Data("photos").Select(p => (int)p["activiteit_id"]).OrderBy(id => id));
            Assert.All(TestHost.Data("photos"), p => Assert.Equal(2, p["files"].AsObject().Count));
            Assert.Equal(0, UploadServices.Instance.NumberOfPhotos());

            // A second upload with nothing left must give the no-photos alert.
            TestHost.Menu(page, "Upload foto's");
            Assert.True(TestHost.Run(() => PhoneHost.Alerts.Contains("Geen foto's: Er zijn geen foto's om te versturen.")));
        }

        [Fact]
        public void OnCellularTheUploadAsksFirstAndNoSendsNothing()
        {
            TestHost.Reset();
            CrossConnectivity.Current.Connection = ConnectionType.Cellular;
            var page = SupervisorWithWaitingPhotos();
            // With AlertAnswer false, the wifi question is answered no, so even after waiting the
            // service must hold no photos.
            PhoneHost.AlertAnswer = false;

            TestHost.Menu(page, "Upload foto's");

            Assert.True(TestHost.Run(() => PhoneHost.Alerts.Contains("Geen wifi beschikbaar!: Weet u zeker dat u de foto's wilt uploaden?")));
            TestHost.Run(() => false, 1);
            Assert.Empty(TestHost.Data("photos"));
        }

        [Fact]
        public void ASwitchToCellularSendsTheThumbnailsByItself()
        {
            TestHost.Reset();
            SupervisorWithWaitingPhotos();

            // The change to cellular starts this upload by itself, with no menu item. Each of the
            // two entries holds only the file under key 1.
            CrossConnectivity.Current.Connection = ConnectionType.Cellular;

            Assert.True(TestHost.Run(() => TestHost.Data("photos").Count == 2));
            Assert.All(TestHost.Data("photos"), p => Assert.Equal("1", p["files"].AsObject().Single().Key));
        }

        [Fact]
        public void ATeamMembersPhotoGoesOutOnceWhateverTheNumberOfClients()
        {
            TestHost.Reset();
            Settings.Instance.Team = new Team { TeamId = 1, ActivityId = 1001, Name = "Team 1" };
            TestHost.SignedIn("1001");
            var page = TestHost.Shown<TeamDetailPage>();
            Assert.True(TestHost.Run(() => Settings.Instance.Clients.Count == 1 && !page.ViewModel.IsBusy));
            // A client of an earlier outing is still stored.
            Settings.Instance.AddClient(new Client { RelationId = 502, ActivityId = 1002 });
            // The team photo is the only photo waiting; the two stored clients must not make it go
            // out twice.
            var path = CameraService.TakePhoto().Result;
            Settings.Instance.Team.AddPhoto(path, PhotoAlbumServices.Instance.CreateThumbnailPhoto(path), PhotoAlbumServices.Instance.CreateTilePhoto(path), Location.DefaultLocation);
            var progress = new System.Collections.Generic.List<string>();
            // Progress messages are recorded as Index van Count. A single 1 van 1 shows the run
            // held one photo.
            MessagingCenter.Subscribe<UploadServices>(progress, UploadServices.UPDATE_PROGRESS, s => progress.Add($"{s.Index} van {s.Count}"));

            CrossConnectivity.Current.Connection = ConnectionType.Cellular;
            Assert.True(TestHost.Run(() => TestHost.Data("photos").Count == 1));
            // Waiting for IsUploading to clear before unsubscribing makes sure late progress
            // messages still land in the list.
            TestHost.Run(() => !UploadServices.Instance.IsUploading);
            MessagingCenter.Unsubscribe<UploadServices>(progress, UploadServices.UPDATE_PROGRESS);
            Assert.Equal(new[] { "1 van 1" }, progress);
        }

        [Fact]
        public void TheStopwatchCountsLapsStopsAndResets()
        {
            TestHost.Reset();
            TestHost.SignedIn("7001");
            TestHost.Menu(TestHost.Shown<SupervisorMainPage>(), "Stopwatch");
            var page = TestHost.Shown<StopwatchPage>();
            // The time display is the label with font size 48.
            var time = TestHost.Find<Label>(page, l => l.FontSize == 48);

            // Right starts the watch, and the label must reach 00:00:01.
            page.ViewModel.ToggleCommandRight.Execute(null);
            Assert.True(TestHost.Run(() => time.Text == "00:00:01"));
            // After Left then Right, one lap is stored, TimeElapsed equals that of a fresh
            // StopwatchViewModel, and the left command reads Reset.
            page.ViewModel.ToggleCommandLeft.Execute(null);
            page.ViewModel.ToggleCommandRight.Execute(null);
            Assert.Single(page.ViewModel.Laps);
            Assert.Equal(page.ViewModel.TimeElapsed, new StopwatchViewModel().TimeElapsed);
            Assert.Equal("Reset", page.ViewModel.LeftCommandLabel);

            // Left, now acting as Reset, clears the laps and sets the label back to 00:00:00.
            page.ViewModel.ToggleCommandLeft.Execute(null);
            Assert.Empty(page.ViewModel.Laps);
            Assert.Equal("00:00:00", time.Text);
        }
    }
}
