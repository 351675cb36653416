using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public enum ToastNotificationType
    {
        Error,
        Info,
        Success
    }

    public class MenuListItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string IconSource { get; set; }
        public ICommand Cmd { get; set; }
    }

    public class BaseViewModel : BaseNotify
    {
        bool _isBusy;
        // TeamDetailPage reads this in its constructor, before OnAppearing asks the service.
        bool _isNetworkReachable = CrossConnectivity.Current.IsConnected;

        public BaseViewModel()
        {
            MenuItems.CollectionChanged += (sender, e) => SetPropertyChanged(nameof(MenuHeight));
            // Expired is raised after every service answer; what is derived from it follows.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Expired))
                {
                    SetPropertyChanged(nameof(IsExpired));
                    SetPropertyChanged(nameof(IsNotExpired));
                }
            };
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetPropertyChanged(ref _isBusy, value); }
        }

        public bool IsNetworkReachable
        {
            get { return _isNetworkReachable; }
            set { SetPropertyChanged(ref _isNetworkReachable, value); }
        }

        public ObservableCollection<MenuListItem> MenuItems { get; } = new ObservableCollection<MenuListItem>();

        /// <summary>
        /// The menu's rows are 45 high.
        /// </summary>
        public double MenuHeight => MenuItems.Count * 45;

        public bool Expired => Settings.Instance.Expired;

        public virtual bool IsExpired => Expired;

        public bool IsNotExpired => !IsExpired;

        /// <summary>
        /// Runs a service call as busy, reports its failure as the other view models do, and
        /// raises Expired after it, since any answer may have closed the activity.
        /// </summary>
        protected async Task RunServiceCall(Func<Task> action)
        {
            using (new Busy(this))
            {
                try
                {
                    await action();
                }
                catch (NetworkRechableException)
                {
                    MessagingCenter.Send<BaseViewModel, InfoMessage>(this, Messages.InfoMessageReceived, new InfoMessage { MessageType = ToastNotificationType.Info, Message = "Geen internet verbinding." });
                }
                catch (System.Exception e)
                {
                    MessagingCenter.Send<BaseViewModel, System.Exception>(this, Messages.ExceptionOccurred, e);
                }
                finally
                {
                    SetPropertyChanged(nameof(Expired));
                }
            }
        }

        /// <summary>
        /// Takes a camera photo, adds it to the entity as its own Photo, sends the low resolution
        /// and marks it on the service as the entity's photo. Run it through RunServiceCall.
        /// </summary>
        protected async Task MakeEntityPhoto(BussinesEntity entity, Func<TeamPhoto, Task<bool>> markPhoto)
        {
            try
            {
                var destPath = await CameraService.TakePhoto();
                if (destPath == null)
                {
                    return;
                }

                var thumbnailPath = PhotoAlbumServices.Instance.CreateThumbnailPhoto(destPath);
                var tilePath = PhotoAlbumServices.Instance.CreateTilePhoto(destPath);
                var location = await LocationService.GetLocation() ?? Location.DefaultLocation;

                var photo = entity.AddPhoto(destPath, thumbnailPath, tilePath, location);
                entity.Photo = photo;
                Settings.Instance.Save();

                photo.PhotoId = await PhotoAlbumServices.Instance.SendPhoto(entity.ActivityId, photo, PHOTO_RESOLUTION.LoRes);
                Settings.Instance.Save();
                await markPhoto(photo);
            }
            catch (NoCameraException)
            {
                throw new System.Exception("Geen toegang tot camera!");
            }
        }
    }
}
