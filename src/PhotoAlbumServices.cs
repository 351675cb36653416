/*
 * Talks to a photo album web service and keeps the matching image files under Keys.BasePath. It
 * downloads a photo by id, lists the photos of an activity, uploads a photo at low or high
 * resolution, and reports a photo. It also derives smaller thumbnail and tile images from
 * downloaded files. Every request goes through ApiClient with the token of one shared
 * CancellationTokenSource. JSON replies are read as a BaseReponseObject, where status OK and
 * EXPIRED both count as success. On EXPIRED, the Expired flag is stored in Settings and saved.
 * File names come from the photo id with "_thumbnail" and "_tile" suffixes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;

namespace GaltaRo.Shared
{
    /// <summary>
    /// Reached through Instance, so the cancellation source and the TeamPhotos list are shared by
    /// all callers.
    /// </summary>
    public class PhotoAlbumServices
    {
        /// <summary>
        /// Passed as both the width and the height argument of ImageResizer.ResizeImage when a
        /// thumbnail is made.
        /// </summary>
        const int THUMBNAIL_PHOTO_WIDTH = 640;
        /// <summary>
        /// Passed as both the width and the height argument of ImageResizer.ResizeImage when a tile
        /// is made.
        /// </summary>
        const int TILE_PHOTO_WIDTH = 240;

        static PhotoAlbumServices _instance;
        public static PhotoAlbumServices Instance
        {
            get
            {
                // Builds the single instance on first access and returns that same object
                // afterwards.
                return _instance ?? (_instance = new PhotoAlbumServices());
            }
        }

        /// <summary>
        /// Replaced by GetPhotosByActivityId with the list it last returned.
        /// </summary>
        Collection<TeamPhoto> TeamPhotos { get; set; } = new Collection<TeamPhoto>();
        public static Dictionary<int, TeamPhoto> ImageCache { get; } = new Dictionary<int, TeamPhoto>();

        /// <summary>
        /// Supplies the token passed to every request; CancelTasks swaps it for a new source after
        /// cancelling.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public CancellationToken CancellationToken
        {
            get
            {
                // The token is read at the moment each request starts. Requests started after
                // CancelTasks get the new source's token, while requests already running keep the
                // cancelled one.
                return _cancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Signals cancellation to every request holding the current token, then installs a fresh
        /// source so later requests can still run.
        /// </summary>
        public virtual void CancelTasks()
        {
            if (_cancellationTokenSource.IsCancellationRequested == false)
            {
                if (CancellationToken.CanBeCanceled)
                {
                    _cancellationTokenSource.Cancel();
                    // Without this replacement, every later request would start with an already
                    // cancelled token.
                    _cancellationTokenSource = new CancellationTokenSource();
                }
            }
        }

        /// <summary>
        /// Returns null without contacting the server when the id is 0, no user is logged in, or
        /// there is no network. An image reply is written to disk and returned as a TeamPhoto. A
        /// JSON reply means no image and also yields null. A non-OK HTTP status throws with
        /// result.Error; an OK status without Success throws with the endpoint.
        /// </summary>
        public async Task<TeamPhoto> GetFoto(int photo_id, PHOTO_RESOLUTION resolution)
        {
            if (photo_id == 0)
                return null;
            if (Settings.Instance.User == null)
                return null;
            if (!CrossConnectivity.Current.IsConnected)
                return null;
            
            var teamPhoto = new TeamPhoto { PhotoId = photo_id };
            var filePath = Path.Combine(Keys.BasePath, $"{photo_id}.jpg");

            var parms = new List<string>();
            parms.Add($"foto_id={photo_id}");
            parms.Add($"res={(int)resolution}");          
            // For photo 42 and a resolution whose numeric value is 1, the body is
            // "foto_id=42&res=1".
            var body = string.Join("&", parms.ToArray());

            var username = Settings.Instance.User.Code;
            var endpoint = $"{Keys.ApplicationMobileServicePhotoAlbumURL}/GetFoto";
            var apiClient = new ApiClient();
            var result = await apiClient.PostAsync(username, endpoint, body, CancellationToken, false);
            switch (result.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                    if (result.Success)
                    {
                        var name = photo_id.ToString();
                        // A missing byte array means the server answered with JSON instead of
                        // image data. Statuses other than OK and EXPIRED throw here; the other two
                        // end in a null result.
                        if (result.ByteArray == null)
                        {
                            var converter = new ExpandoObjectConverter();
                            var dataObject = JsonConvert.DeserializeObject<BaseReponseObject>(result.StringContent, converter);
                            if (dataObject.status == ErrorCodes.OK || dataObject.status == ErrorCodes.EXPIRED)
                            {
                                var jObject = dataObject.data as JObject;
                                if (jObject != null)
                                {
                                    JToken noData;
                                    if (jObject.TryGetValue("nodata", out noData))
                                    {
                                        var value = ((JValue)noData).Value;
                                    }

                                }
                            }
                            else
                                throw new UnknownResponseException(result.Error);
                            if (dataObject.status == ErrorCodes.EXPIRED)
                            {
                                // Only reached inside the EXPIRED check, so this always stores
                                // true.
                                Settings.Instance.Expired = dataObject.status == ErrorCodes.EXPIRED;
                                Settings.Instance.Save();
                            }

                            return null;
                        }
                        else
                        {
                            // High resolution: the full image becomes {id}.jpg, and the thumbnail
                            // and tile are then derived from it on disk.
                            if (resolution == PHOTO_RESOLUTION.HiRes)
                            {
                                filePath = Path.Combine(Keys.BasePath, $"{name}.jpg");

                                // FileMode.Create below would truncate an existing file anyway;
                                // the delete clears it first.
                                File.Delete(filePath);
                                // This matches the path CreateThumbnailPhoto returns for {id}.jpg,
                                // because both build "{id}_thumbnail.jpg" under BasePath.
                                var thumbnailPath = Path.Combine(Keys.BasePath, $"{name}_thumbnail.jpg");
                                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                                {
                                    stream.Write(result.ByteArray, 0, result.ByteArray.Length);
                                }
                                teamPhoto = new TeamPhoto { PhotoId = photo_id, FilePath = filePath };
                                // CreateThumbnailPhoto skips existing files, so a thumbnail left
                                // by an earlier low-resolution download is kept rather than
                                // rebuilt from the new full image.
                                teamPhoto.ThumbnailPath = CreateThumbnailPhoto(filePath);
                                // Must follow the thumbnail step, since the tile is resized from
                                // the thumbnail file. For photo 42, the tile is
                                // "42_thumbnail_tile.jpg", the same name the low-resolution branch
                                // produces.
                                teamPhoto.TitlePath = CreateTilePhoto(thumbnailPath);
                            }
                            else
                            {

                                // Low resolution: the received bytes are the thumbnail itself. A
                                // write failure is only logged, and the path and tile step still
                                // follow.
                                try
                                {
                                    filePath = Path.Combine(Keys.BasePath, $"{name}_thumbnail.jpg");
                                    File.Delete(filePath);
                                    using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                                    {
                                        stream.Write(result.ByteArray, 0, result.ByteArray.Length);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Console.Error.WriteLine(ex);
                                }

                                teamPhoto = new TeamPhoto { PhotoId = photo_id, ThumbnailPath = filePath };
                                teamPhoto.TitlePath = CreateTilePhoto(filePath);
                            }
                            return teamPhoto;
                        }
                    }
                    // Reached only when the status is OK but Success is false, which leads to the
                    // throw after the switch.
                    break;
                default:
                    throw new UnknownResponseException(result.Error);
            }

            throw new UnknownResponseException(endpoint);
        }

        /// <summary>
        /// Throws NetworkRechableException when the API is unreachable. When data is an object (the
        /// "nodata" case), an empty collection is returned. When data is an array, one TeamPhoto is
        /// built per element. A service error status throws ServiceErrorResponseException built
        /// from errorcode and errormessage.
        /// </summary>
        public async Task<Collection<TeamPhoto>> GetPhotosByActivityId(int activityid)
        {
            var connection = await ConnectionServices.Instance.IsApiReachable();
            if (!connection)
                throw new NetworkRechableException();

            // Used to parse coordinates sent as text, so that the decimal point is read the same
            // way on every device locale.
            System.Globalization.CultureInfo EnglishCulture = new System.Globalization.CultureInfo("en");

            var endpoint = $"{Keys.ApplicationMobileServicePhotoAlbumURL}/GetFotoList";
            var apiClient = new ApiClient();
            var result = await apiClient.PostAsync(Settings.Instance.User.Code, endpoint, $"activiteit_id={activityid}", CancellationToken, false);
            switch (result.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                    if (result.Success)
                    {
                        var converter = new ExpandoObjectConverter();
                        var dataObject = JsonConvert.DeserializeObject<BaseReponseObject>(result.StringContent, converter);
                        if (dataObject.status == ErrorCodes.OK || dataObject.status == ErrorCodes.EXPIRED)
                        {
                            Collection<TeamPhoto> teamPhotos = new Collection<TeamPhoto>();

                            var jObject = dataObject.data as JObject;
                            if (jObject != null)
                            {
                                JToken noData = new JValue("");
                                if (jObject.TryGetValue("nodata", out noData))
                                {
                                    var value = ((JValue)noData).Value;
                                }

                            }
                            else
                            {
                                // Any data that is neither an object nor an array leaves dataArray
                                // null, and the loop then throws.
                                var dataArray = dataObject.data as JArray;

                                foreach (JToken token in dataArray)
                                {
                                    var original = token as JObject;

                                    // Each element must carry foto_id, team_id, lat and long. The
                                    // casts read the JSON values as Int32.
                                    var photoid = (Int32)original.GetValue("foto_id");
                                    var teamid = (Int32)original.GetValue("team_id");
                                    // A number is taken as it is; text such as "52.37" is read
                                    // with the "en" culture, whatever the phone's locale.
                                    double lat = Convert.ToDouble(((JValue)original.GetValue("lat")).Value, EnglishCulture);
                                    double lon = Convert.ToDouble(((JValue)original.GetValue("long")).Value, EnglishCulture);
                                    // The timestamp is the moment of parsing, not a value from the
                                    // server. The flags mark each photo as present on the server
                                    // in low resolution only.
                                    teamPhotos.Add(new TeamPhoto { TeamId = teamid, PhotoId = photoid, ActivityId = activityid, Location = new Location { Longitude = lon, Latitude = lat, Timestamp = DateTime.Now }, LoResSendedToServer = true, HiResSendedToServer = false });
                                }
                            }
                            if (dataObject.status == ErrorCodes.EXPIRED)
                            {
                                Settings.Instance.Expired = dataObject.status == ErrorCodes.EXPIRED;
                                Settings.Instance.Save();
                            }
                            // Replaced even when the list is empty.
                            TeamPhotos = teamPhotos;
                            return teamPhotos;
                        }
                        else
                        {
                            // This branch expects data to be an object, and formats the message as
                            // "errorcode: errormessage".
                            var errorcode = (dataObject.data as JObject).GetValue("errorcode");
                            var errormessage = (dataObject.data as JObject).GetValue("errormessage");
                            throw new ServiceErrorResponseException($"{errorcode}: {errormessage}");
                        }
                    }
                    break;
                default:
                    throw new UnknownResponseException(result.Error);
            }
            throw new UnknownResponseException(endpoint);
        }

        /// <summary>
        /// Uploads the thumbnail file for LoRes, or the full file for HiRes, with the metadata in
        /// the query string. On success, it writes the returned id and the activity into teamPhoto,
        /// sets the flag for the sent resolution and returns the id. It throws when the API is
        /// unreachable or no user is logged in.
        /// </summary>
        public async Task<int> SendPhoto(int activityid, TeamPhoto teamPhoto, PHOTO_RESOLUTION resolution = PHOTO_RESOLUTION.LoRes)
        {
            var connection = await ConnectionServices.Instance.IsApiReachable();
            if (!connection)
                throw new NetworkRechableException();

            if (Settings.Instance.User == null)
                throw new UnknownResponseException("Niet ingelogd");

            System.Globalization.CultureInfo EnglishCulture = new System.Globalization.CultureInfo("en");

            var parms = new List<string>();
            parms.Add($"activiteit_id={activityid}");
            parms.Add("mime=jpeg");
            parms.Add($"team_id={teamPhoto.TeamId}");
            parms.Add($"res={(int)resolution}");
            // The "en" culture gives a point as the decimal separator, so 52.37 is sent as "52.37"
            // even where the locale would write "52,37".
            parms.Add("lat=" + teamPhoto.Location.Latitude.ToString(EnglishCulture));
            parms.Add("long=" + teamPhoto.Location.Longitude.ToString(EnglishCulture));
            // A photo that already has a nonzero server id is sent with it. A new photo gets its
            // id from the reply instead.
            if (teamPhoto.PhotoId != 0)
                parms.Add($"foto_id={teamPhoto.PhotoId}");


            var parameters = string.Join("&", parms.ToArray());

            byte[] bytesImage = null;
            using (var memoryStream = new MemoryStream())
            {
                // Path.Combine returns a rooted second argument unchanged, so both full paths and
                // bare file names under BasePath resolve.
                var photoFilePath = Path.Combine(Keys.BasePath, teamPhoto.ThumbnailPath);
                if (resolution == PHOTO_RESOLUTION.HiRes)
                {
                     photoFilePath = Path.Combine(Keys.BasePath, teamPhoto.FilePath);
                }

                // The request is awaited inside this block, so the file stays open until the
                // upload finishes.
                using (Stream inputStream = File.OpenRead(photoFilePath))
                {
                    inputStream.CopyTo(memoryStream);
                    bytesImage = memoryStream.ToArray();
                    var endpoint = $"{Keys.ApplicationMobileServicePhotoAlbumURL}/SetFoto?{parameters}";
                    var apiClient = new ApiClient();
                    var result = await apiClient.PutAsync(Settings.Instance.User.Code, endpoint, bytesImage, CancellationToken, true);
                    switch (result.StatusCode)
                    {
                        case System.Net.HttpStatusCode.OK:
                            if (result.Success)
                            {
                                var converter = new ExpandoObjectConverter();
                                var dataObject = JsonConvert.DeserializeObject<BaseReponseObject>(result.StringContent, converter);
                                if (dataObject.status == ErrorCodes.OK || dataObject.status == ErrorCodes.EXPIRED)
                                {
                                    // Takes the value of the first property of data, whatever its
                                    // name; for example, {"foto_id": 17} yields 17.
                                    var foto_id = (int)(((JProperty)((JObject)dataObject.data).First).Value as JValue);
                                    teamPhoto.PhotoId = foto_id;
                                    teamPhoto.ActivityId = activityid;

                                    // Only the flag of the resolution just sent is set; the other
                                    // flag keeps its earlier value.
                                    if (resolution == PHOTO_RESOLUTION.HiRes)
                                    {
                                        teamPhoto.HiResSendedToServer = true;
                                    }

                                    if (resolution == PHOTO_RESOLUTION.LoRes)
                                    {
                                        teamPhoto.LoResSendedToServer = true;
                                    }

                                    if (dataObject.status == ErrorCodes.EXPIRED)
                                    {
                                        Settings.Instance.Expired = dataObject.status == ErrorCodes.EXPIRED;
                                        Settings.Instance.Save();
                                    }
                                    return foto_id;
                                }
                                else
                                {
                                    var errorcode = (dataObject.data as JObject).GetValue("errorcode");
                                    var errormessage = (dataObject.data as JObject).GetValue("errormessage");
                                    throw new ServiceErrorResponseException($"{errorcode}: {errormessage}");
                                }
                            }
                            break;
                        default:
                            throw new UnknownResponseException(result.Error);
                    }
                    throw new UnknownResponseException(endpoint);
                }
            }
        }

        /// <summary>
        /// Sends the photo id and the reporter's address to MarkOngeschikt. It returns true on OK
        /// or EXPIRED and throws in every other case, so it never returns false.
        /// </summary>
        public async Task<bool> ReportAbuse(TeamPhoto photo, string Email)
        {
            var connection = await ConnectionServices.Instance.IsApiReachable();
            if (!connection)
                throw new NetworkRechableException();

            var parms = new List<string>();
            parms.Add($"foto_id={photo.PhotoId}");
            parms.Add("melder=" + WebUtility.UrlEncode(Email));

            var parameters = string.Join("&", parms.ToArray());

            var endpoint = $"{Keys.ApplicationMobileServicePhotoAlbumURL}/MarkOngeschikt";
            var apiClient = new ApiClient();
            var result = await apiClient.PostAsync(Settings.Instance.User.Code, endpoint, parameters, CancellationToken, false);
            switch (result.StatusCode)
            {
                case System.Net.HttpStatusCode.OK:
                    if (result.Success)
                    {
                        var converter = new ExpandoObjectConverter();
                        var dataObject = JsonConvert.DeserializeObject<BaseReponseObject>(result.StringContent, converter);
                        if (dataObject.status == ErrorCodes.OK || dataObject.status == ErrorCodes.EXPIRED)
                        {
                            if (dataObject.status == ErrorCodes.EXPIRED)
                            {
                                Settings.Instance.Expired = dataObject.status == ErrorCodes.EXPIRED;
                                Settings.Instance.Save();
                            }
                            return true;
                        }
                        else
                        {
                            var errorcode = (dataObject.data as JObject).GetValue("errorcode");
                            var errormessage = (dataObject.data as JObject).GetValue("errormessage");
                            throw new ServiceErrorResponseException($"{errorcode}: {errormessage}");
                        }
                    }
                    break;
                default:
                    throw new UnknownResponseException(result.Error);
            }
            throw new UnknownResponseException(endpoint);
        }

        /// <summary>
        /// Maps "/dir/42.jpg" to "42_thumbnail.jpg" under BasePath. It writes the file only when
        /// none exists there and the resizer returns bytes, and returns the path even when nothing
        /// was written.
        /// </summary>
        public string CreateThumbnailPhoto(string photoFilePath)
        {
            var fileName = $"{Path.GetFileNameWithoutExtension(photoFilePath)}_thumbnail.jpg";
            var thumbnailPath = Path.Combine(Keys.BasePath, fileName);
            if (!File.Exists(thumbnailPath))
            {
                var resized = ImageResizer.ResizeImage(photoFilePath, THUMBNAIL_PHOTO_WIDTH, THUMBNAIL_PHOTO_WIDTH);
                if (resized != null)
                {
                    using (var stream = new FileStream(thumbnailPath, FileMode.Create, FileAccess.Write))
                    {
                        stream.Write(resized, 0, resized.Length);
                    }
                }
            }
            return thumbnailPath;
        }

        /// <summary>
        /// Maps "42_thumbnail.jpg" to "42_thumbnail_tile.jpg" under BasePath. As with thumbnails,
        /// an existing tile is reused, and the path is returned even when resizing gives no bytes.
        /// </summary>
        public string CreateTilePhoto(string photoFilePath)
        {
            var fileName = $"{Path.GetFileNameWithoutExtension(photoFilePath)}_tile.jpg";
            var tilePath = Path.Combine(Keys.BasePath, fileName);
            if (!File.Exists(tilePath))
            {
                var resized = ImageResizer.ResizeImage(photoFilePath, TILE_PHOTO_WIDTH, TILE_PHOTO_WIDTH);
                if (resized != null)
                {
                    using (var stream = new FileStream(tilePath, FileMode.Create, FileAccess.Write))
                    {
                        stream.Write(resized, 0, resized.Length);
                    }
                }
            }
            return tilePath;
        }
    }
}
