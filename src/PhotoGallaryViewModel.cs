using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    /// <summary>
    /// View model for the event picturre gallary.
    /// </summary>
    public class PhotoGallaryViewModel : BaseViewModel 
    {
        /// <summary>
        /// Backing field for GenericEntity; every command in this class reads it without a null
        /// check, so it must be set before any command runs.
        /// </summary>
        private BussinesEntity _genericEntity;

        /// <summary>
        /// Gets or sets the generic entity.
        /// </summary>
        /// <value>The generic entity.</value>
        public BussinesEntity GenericEntity {
            get {
                return _genericEntity;
            }
            set {
                SetPropertyChanged (ref _genericEntity, value);
            }
        }

        /// <summary>
        /// A client's photos follow that client's own closed state, as the supervisor's pages do;
        /// a team's follow the flag of the service's answers.
        /// </summary>
        public override bool IsExpired => (GenericEntity as Client)?.IsExpired ?? base.IsExpired;

        /// <summary>
        /// Gets or sets the album.
        /// </summary>
        /// <value>The album.</value>
        public ObservableCollection<TeamPhoto> Album { get; set; } = new ObservableCollection<TeamPhoto>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoGallaryViewModel"/> class.
        /// </summary>
        public PhotoGallaryViewModel ()
        {


         
        }

        /// <summary>
        /// The refresh gallery command.
        /// </summary>
        private Command refreshGalleryCommand;

        /// <summary>
        /// Gets the refresh gallery command.
        /// </summary>
        /// <value>The refresh gallery command.</value>
        public Command RefreshGalleryCommand
        {
            get
            {
                return refreshGalleryCommand ?? (refreshGalleryCommand = new Command(async () => await ExecuteRefreshGalleryCommand()));
            }
        }

        /// <summary>
        /// Executes the refresh gallery command.
        /// </summary>
        /// <returns>The refresh gallery command.</returns>
        async Task ExecuteRefreshGalleryCommand()
        {
            using (new Busy(this))
            {
                try
                {
                    await GenericEntity.Refresh();
                }
                catch (NetworkRechableException ) 
                {
                    MessagingCenter.Send<BaseViewModel, InfoMessage>(this, Messages.InfoMessageReceived, new InfoMessage { MessageType = ToastNotificationType.Info , Message = "Geen internet verbinding. Lijst is niet ververst."});

                }
                catch (System.Exception e)
                {
                    MessagingCenter.Send<BaseViewModel, System.Exception>(this, Messages.ExceptionOccurred, e);
                }
                finally
                {
                    // Runs in finally, so the album is rebuilt from the entity's current
                    // PhotoGallery even when the refresh failed or there was no connection. A new
                    // collection instance replaces the old one, and Album raises no change
                    // notification of its own.
                    Album = new ObservableCollection<TeamPhoto>(GenericEntity.PhotoGallery);
                    // Notifications are posted to the main thread because bound views must be
                    // updated there, whichever thread the await resumed on.
                    Device.BeginInvokeOnMainThread(() => this.SetPropertyChanged(nameof(GenericEntity)));
                    Device.BeginInvokeOnMainThread(() => this.SetPropertyChanged(nameof(Expired)));
                    // Saved after every refresh attempt, successful or not.
                    Settings.Instance.Save();
                }
            }

        }

        /// <summary>
        /// The make event photo command.
        /// </summary>
        private Command makeEventPhotoCommand;

        /// <summary>
        /// Gets the make event photo command.
        /// </summary>
        /// <value>The make event photo command.</value>
        public Command MakeEventPhotoCommand
        {
            get
            {
                return makeEventPhotoCommand ?? (makeEventPhotoCommand = new Command(async () => await ExecuteMakeEventPhotoCommand()));
            }
        }

        /// <summary>
        /// Executes the make event photo command.
        /// </summary>
        /// <returns>The make event photo command.</returns>
        async Task ExecuteMakeEventPhotoCommand()
        {
            // Once the activity has expired, no new photos can be added.
            if (this.IsExpired) {
                return;
            }
            try {
                // A null path means no photo was taken; nothing further happens then.
                string destPath = await CameraService.TakePhoto ();
                if (destPath != null) 
                {
                    // The processing runs as a detached task, so the command returns before the
                    // photo is processed. Because the lambda is async, Start only begins the work;
                    // later failures are caught inside and never reach the caller.
                    Task task = new Task (async () => {

                        try {
                            // The lambda runs as async void, so the thumbnail and tile are made
                            // inside the try: a failure is reported rather than thrown on the pool.
                            string thumbnailPath = PhotoAlbumServices.Instance.CreateThumbnailPhoto (destPath);
                            string tilePath = PhotoAlbumServices.Instance.CreateTilePhoto (destPath);
                            Location location;
                            try {
                                location = await LocationService.GetLocation ();
                            } catch (NetworkRechableException ) {
                                // Without a network a default location is used, so the photo is
                                // still stored.
                                location = Location.DefaultLocation;
                            }

                            // Store the path to the image file.
                            var photo = GenericEntity.AddPhoto (destPath, thumbnailPath,tilePath, location);
                            // The photo is added locally before any upload, so it stays in the
                            // album and settings even if sending fails. The album is the view's,
                            // so it changes on the main thread.
                            Device.BeginInvokeOnMainThread(() => Album.Add (photo));

                            // Let's try to send the photo directly.
                            int photoId = await PhotoAlbumServices.Instance.SendPhoto (GenericEntity.ActivityId, photo, PHOTO_RESOLUTION.LoRes);
                            // The id is assigned only after the low-resolution upload succeeds; if
                            // that upload throws, the photo keeps its previous id.
                            photo.PhotoId = photoId;
                            // We need to update since the photoId has been added.
                            Device.BeginInvokeOnMainThread(() => this.SetPropertyChanged(nameof(Album)));
                            Device.BeginInvokeOnMainThread(() => this.SetPropertyChanged(nameof(Expired)));
                            // And send also send the hi resolution photo.
                            if (ConnectionServices.Instance.IsWifiEnabled())
                            {
                                // The high-resolution copy is sent only over wifi.
                                await PhotoAlbumServices.Instance.SendPhoto(GenericEntity.ActivityId, photo, PHOTO_RESOLUTION.HiRes);
                            }


                        } catch (NetworkRechableException ) {
                            
                        }
                        catch (System.Exception e)
                        {
                            // A lost connection is swallowed silently; any other error is reported
                            // through the messaging center.
                            MessagingCenter.Send<BaseViewModel, System.Exception>(this, Messages.ExceptionOccurred, e);
                        } finally {
                            Device.BeginInvokeOnMainThread(() => this.SetPropertyChanged(nameof(Album)));
                            Device.BeginInvokeOnMainThread(() => this.SetPropertyChanged(nameof(Expired)));
                            // Saved in finally so the locally added photo survives any upload
                            // failure.
                            Settings.Instance.Save ();
                        } 
                    });
                    task.Start ();
                   
                }
            } catch (NoCameraException ) {
                // Only a camera access failure is caught here; other exceptions from TakePhoto
                // propagate to the command.
                MessagingCenter.Send<BaseViewModel, System.Exception>(this, Messages.ExceptionOccurred, new System.Exception("Geen toegang tot camera!"));
            }
        }


        /// <summary>
        /// The get event photo from album command.
        /// </summary>
        private Command getEventPhotoFromAlbumCommand;

        /// <summary>
        /// Gets the get event photo from album command.
        /// </summary>
        /// <value>The get event photo from album command.</value>
        public Command GetEventPhotoFromAlbumCommand
        {
            get
            {
                return getEventPhotoFromAlbumCommand ?? (getEventPhotoFromAlbumCommand = new Command(async () => await ExecuteGetEventPhotoFromAlbumCommand()));
            }
        }

        /// <summary>
        /// Executes the get event photo from album command.
        /// </summary>
        /// <returns>The get event photo from album command.</returns>
        async Task ExecuteGetEventPhotoFromAlbumCommand()
        {
            // Same expiry guard as the camera command.
            if (this.IsExpired) {
                return;
            }
            try {
                string destPath = await CameraService.GetPhotoFromLibrary ();
                if (destPath != null) 
                {
                    Task task = new Task (async () => {
                        // Unlike the camera path, the busy state is held for the whole background
                        // task, including both uploads.
                        using (new Busy(this))
                        {
                            // The default is set first, so a failed location lookup leaves it in
                            // place.
                            Location location = Location.DefaultLocation;

                            try {
                                string thumbnailPath = PhotoAlbumServices.Instance.CreateThumbnailPhoto(destPath);
                                string tilePath = PhotoAlbumServices.Instance.CreateTilePhoto(destPath);
                                try {
                                    location = await LocationService.GetLocation();
                                } catch (NetworkRechableException) {

                                }

                                // Store the path to the image file.
                                var photo = GenericEntity.AddPhoto(destPath, thumbnailPath, tilePath, location);
                                Device.BeginInvokeOnMainThread(() => Album.Add(photo));

                                // Let's try to send the photo directly.
                                int photoId = await PhotoAlbumServices.Instance.SendPhoto(GenericEntity.ActivityId, photo, PHOTO_RESOLUTION.LoRes);
                                // Unlike the camera path, there is no Album notification between
                                // the low- and high-resolution uploads; the view updates only in
                                // finally.
                                photo.PhotoId = photoId;
                                // And send also send the hi resolution photo but only when on wifi.
                                if (ConnectionServices.Instance.IsWifiEnabled()) {
                                    await PhotoAlbumServices.Instance.SendPhoto(GenericEntity.ActivityId, photo, PHOTO_RESOLUTION.HiRes);
                                }

                            } catch (NetworkRechableException) {
                                
                            } catch (System.Exception error) {
                                MessagingCenter.Send<BaseViewModel, System.Exception>(this, Messages.ExceptionOccurred, error);
                            } finally {
                                Device.BeginInvokeOnMainThread(() => this.SetPropertyChanged(nameof(Album)));
                                Device.BeginInvokeOnMainThread(() => this.SetPropertyChanged(nameof(Expired)));
                                Settings.Instance.Save();
                            }
                        }
                    });

                    task.Start ();

                }
            } catch (NoCameraException ) {
                MessagingCenter.Send<BaseViewModel, System.Exception>(this, Messages.ExceptionOccurred, new System.Exception("Geen toegang tot camera!"));
            }
        }
    }
}
