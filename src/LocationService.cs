/*
 * Reads the device's current position through the Geolocator plugin after checking location
 * permission. GetLocation calls CheckPermissions first. CheckPermissions may show an alert on the
 * app's main page and open the app settings, but in that case it returns false, so GetLocation
 * falls back to the default point. It does not wait for the user to change settings.
 */
using System;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class LocationService
    {
        private LocationService()
        {
        }

        /// <summary>
        /// Returns null only when geolocation is unavailable. A denied permission, a null position
        /// or any exception yields the shared DefaultLocation instance rather than a new object.
        /// </summary>
        public static async Task<Location> GetLocation()
        {
            var locator = CrossGeolocator.Current;
            if (!locator.IsGeolocationAvailable)
            {
                return null;
            }

            // This is set on the shared CrossGeolocator.Current, so it also applies to any other
            // code using that locator.
            locator.DesiredAccuracy = 100;

            try
            {
                // first check the permissions
                var permOk = await CheckPermissions(Permission.Location);
                if (!permOk)
                {
                    return Location.DefaultLocation;
                }

                // The wait is limited to two seconds. Any exception raised while waiting is caught
                // below and turned into the default location.
                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(2));

                // try to get the position
                if (position == null)
                {
                    return Location.DefaultLocation;
                }

                // Position.Timestamp is a DateTimeOffset, and taking .DateTime drops its offset.
                var loc = new Location()
                    {
                        Longitude = position.Longitude,
                        Latitude = position.Latitude,
                        Timestamp = position.Timestamp.DateTime
                    };
                        return loc;
            }
            catch (Exception) // Viewer mode problem.
            {                
                return Location.DefaultLocation;
            }
        }

        /// <summary>
        /// Returns true when the permission is already granted, or when the request returns Granted
        /// or has no entry for the permission. Every path that shows an alert returns false,
        /// whichever button the user picks.
        /// </summary>
        public static async Task<bool> CheckPermissions(Permission permission)
        {
            // first check the permissions
            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            bool callRequestPermission = false;
            if (permissionStatus == PermissionStatus.Denied)
            {
                // On iOS, a Denied status goes straight to the Settings alert without making a
                // request.
                if (Device.RuntimePlatform == "iOS")
                {
                    // this code is for iOS
                    var title = $"{permission} Permission";
                    var question = $"To use this plugin the {permission} permission is required. Please go into Settings and turn on {permission} for the app.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    // If there is no current application or main page, no alert is shown and the
                    // method returns false.
                    var task = App.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                    {
                        return false;
                    }

                    var result = await task;
                    if (result)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return false;
                }

                callRequestPermission = true;
            }

            // A Denied status on other platforms, and any status other than Granted, such as
            // Unknown, leads to a request.
            if (callRequestPermission || permissionStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                //Best practice to always check that the key exists
                if (results.ContainsKey(permission) && results[permission] != PermissionStatus.Granted)
                {
                    var title = $"{permission} Permission";
                    var question = $"To use the plugin the {permission} permission is required.";
                    var positive = "Settings";
                    var negative = "Maybe Later";
                    var task = Xamarin.Forms.Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative);
                    if (task == null)
                    {
                        return false;
                    }

                    var result = await task;
                    if (result)
                    {
                        CrossPermissions.Current.OpenAppSettings();
                    }

                    return false;
                }
            }

            return true;
        }
    }
}
