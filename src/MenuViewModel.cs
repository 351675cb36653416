/*
 * View model shared by MenuPage and UploadPhotoPage; it adds nothing to BaseViewModel but a
 * parameterless constructor.
 */
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Connectivity;

namespace GaltaRo.Shared
{
    public class MenuViewModel : BaseViewModel
    {
        public MenuViewModel() : base()
        {
        }

    }
}
