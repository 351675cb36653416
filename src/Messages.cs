/*
 * Names the MessagingCenter channels used across the app, and each value equals its field name. A
 * subscriber receives a message only when both the sender type and this string match, as in the
 * calls made by App and Busy.
 */
using Xamarin.Forms;


namespace GaltaRo.Shared
{
	public class Messages
	{
		public static readonly string IncomingPayloadReceived = "IncomingPayloadReceived";
		public static readonly string RegisteredForRemoteNotifications = "RegisteredForRemoteNotifications";
		public static readonly string ExceptionOccurred = "ExceptionOccurred";
		public static readonly string IncomingPayloadReceivedInternal = "IncomingPayloadReceivedInternal";
		/// <summary>
		/// EnsureAuthenticated sends these two messages, and App subscribes to them in OnStart and
		/// OnResume to pick the next page.
		/// </summary>
		public static readonly string AuthenticationComplete = "AuthenticationComplete";
		public static readonly string AuthenticationFailed = "AuthenticationFailed";
		public static readonly string NotBusy = "NotBusy";
        public static readonly string Busy = "Busy";
        public static readonly string InfoMessageReceived = "InfoMessageReceived";
        public static readonly string UploadPhotos = "UploadPhotos";
        public static readonly string UploadThumbnails = "UploadThumbnails";
        public static readonly string UploadFinished = "UploadFinished";
        public static readonly string UploadError = "UploadError";
        public static readonly string NetworkNotReachable = "NetworkNotReachable";
        public static readonly string NetworkReachable = "NetworkReachable";
        public static readonly string CloseProject = "CloseProject";
        public static readonly string ReOpenProject = "ReOpenProject";
    }
}
