/*
 * Turns the platform connectivity events into MessagingCenter messages and offers reachability
 * checks. The constructor subscribes two handlers, and each constructed instance adds its own
 * pair. A lost connection sends an error InfoMessage and then NetworkNotReachable; a regained one
 * sends NetworkReachable. A change of connection type sends an info message and then asks for a
 * full upload on WiFi or a thumbnail upload on cellular. IsApiReachable first checks the local
 * connection and then probes the service host.
 */
using System;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;
using GaltaRo.Shared;
using System.Linq;

namespace GaltaRo.Shared
{
	public class ConnectionServices
	{
		private static ConnectionServices _instance;

		public static ConnectionServices Instance => _instance ?? (_instance = new ConnectionServices());

		public ConnectionServices()
		{
			// The handler ignores the event args and reads IsConnected again, posting to the main
			// thread so subscribers get the messages there.
			CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					if (!CrossConnectivity.Current.IsConnected)
					{
						// On loss, the error info message goes out before NetworkNotReachable, so
						// listeners see it first.
						MessagingCenter.Send(this, Messages.InfoMessageReceived, new InfoMessage { MessageType = ToastNotificationType.Error, Message = "Geen internet verbinding beschikbaar. Om alle functies van Contoso App te kunnen gebruiken heeft u een internet verbinding nodig." });
						MessagingCenter.Send(this, Messages.NetworkNotReachable);
						return;
					}

					MessagingCenter.Send(this, Messages.NetworkReachable);
				});
			};


			CrossConnectivity.Current.ConnectivityTypeChanged += (sender, args) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// WiFi is checked first, so a WiFi connection gets the full photo upload
					// message and only cellular gets the thumbnail one; any other type sends
					// nothing.
					if (IsWifiEnabled())
					{
						System.Threading.Thread.Sleep(100);
						MessagingCenter.Send(this, Messages.InfoMessageReceived, new InfoMessage { Message = "Internet verbinding Beschikbaar. Uw bedrijfsuitje foto's worden naar Contoso Uitjes gestuurd." });
						MessagingCenter.Send(this, Messages.UploadPhotos);
						return;
					}

					if (IsMobileEnabled())
					{
						System.Threading.Thread.Sleep(100);
						MessagingCenter.Send(this, Messages.InfoMessageReceived, new InfoMessage { Message = "Internet verbinding Beschikbaar. Uw bedrijfsuitje foto's worden naar Contoso Uitjes gestuurd." });
						MessagingCenter.Send(this, Messages.UploadThumbnails);
						return;
					}
				});
			};

		}

		public async Task<bool> IsApiReachable()
		{
            if (!CrossConnectivity.Current.IsConnected)
            {
                return false;
            }

			// Probes the host and port from Keys with a 3000 ms timeout; the IsConnected check
			// above skips this probe when offline.
			var isReachable = await CrossConnectivity.Current.IsRemoteReachable(Keys.ApplicationMobileService, Keys.ApplicationMobileServicePort, 3000);
			if (!isReachable)
			{
				return false;
			}

			return true;
		}

		public bool IsWifiEnabled()
		{
            
			// Only the first listed connection type is compared, so a device listing cellular
			// before WiFi counts as not on WiFi.
			var ct = CrossConnectivity.Current.ConnectionTypes.FirstOrDefault();
			return ct == ConnectionType.WiFi;
		}

		public bool IsMobileEnabled()
		{
			var ct = CrossConnectivity.Current.ConnectionTypes.FirstOrDefault();
			return ct == ConnectionType.Cellular;
		}
	}
}
