/*
 * Calls a remote service to create and rename teams, list the teams of an activity, mark a team
 * photo, send and read a team's location, and fetch a share URL (the share URL comes from the
 * customer base URL rather than the team one). Every public method follows the same path: it
 * checks that the API is reachable, builds a form-style body of key=value pairs joined by "&", and
 * POSTs it through ApiClient with the current user's code and the shared cancellation token. It
 * rejects failed HTTP results and then deserializes a BaseReponseObject. Statuses OK and EXPIRED
 * both count as success, and EXPIRED also saves the expired flag in Settings. Any other status
 * becomes a ServiceErrorResponseException, and CancelTasks aborts every call holding the current
 * token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace GaltaRo.Shared
{
    // ReSharper disable once UnusedMember.Global
    public class TeamsServices
    {
        /// <summary>
        /// Backing field for the shared instance, created on the first read of Instance and reused
        /// after that.
        /// </summary>
        private static TeamsServices _instance;
        // ReSharper disable once UnusedMember.Global
        public static TeamsServices Instance => _instance ?? (_instance = new TeamsServices());
        
        /// <summary>
        /// One source is shared by every request this class starts, so a single CancelTasks call
        /// reaches all requests in flight.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Reads the current source each time, so each request gets the token that is current when
        /// it starts. A token taken before CancelTasks stays cancelled, and requests started
        /// afterwards get the fresh one.
        /// </summary>
        public CancellationToken CancellationToken => _cancellationTokenSource.Token;
     
        /// <summary>
        /// Cancels every request holding the current token, then swaps in a new source so later
        /// calls are not born cancelled.
        /// </summary>
        public virtual void CancelTasks()
        {
            if (_cancellationTokenSource.IsCancellationRequested == false)
                if (CancellationToken.CanBeCanceled)
                {
                    // Cancel must run before the swap; once the field is replaced, the old source
                    // is no longer reachable from here.
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource = new CancellationTokenSource();
                }
        }

        /// <summary>
        /// Replaced as a whole by GetTeamsByActivityId with the list from the latest successful
        /// fetch.
        /// </summary>
        private Collection<Team> Teams { get; set; } = new Collection<Team>();
        
        /// <summary>
        /// Creates a team on the server for the activity and returns it with the server-assigned
        /// id. Only the activity id is sent; teamName is copied onto the returned object locally.
        /// </summary>
        public async Task<Team> CreateTeam(int activityId, string teamName)
        {
            // Every method starts with this reachability check and throws NetworkRechableException
            // before any request is built.
            bool isApiReachable = await ConnectionServices.Instance.IsApiReachable();
            
            if (!isApiReachable)
            {
                throw new NetworkRechableException();
            }

            //create body
            var fields = new List<string> {"activiteit_id=" + activityId};

            // A single field gives a body such as "activiteit_id=5" with no separator.
            string body = string.Join("&", fields.ToArray());

            string endpoint = Keys.ApplicationMobileServiceTeamURL + "/SetTeam";

            var apiClient = new ApiClient();
            var result =
                await apiClient.PostAsync(Settings.Instance.User.Code, endpoint, body, CancellationToken, false);

            // Two gates run before any JSON is read: the HTTP status must be OK, and ApiClient's
            // Success flag must be true. Either failure raises UnknownResponseException.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(result.Error);
            }

            if (result.Success == false)
            {
                throw new UnknownResponseException(result.Error);
            }
            
            var expandoConverter = new ExpandoObjectConverter();
            // The data member is examined below as JObject or JArray tokens, so its shape decides
            // which branch each method takes.
            var responseobject = (BaseReponseObject) JsonConvert.DeserializeObject(result.StringContent, typeof(BaseReponseObject), expandoConverter);

            // EXPIRED still carries a usable payload, so it is handled like OK apart from the
            // expired flag saved below.
            if (responseobject.status == ErrorCodes.OK || responseobject.status == ErrorCodes.EXPIRED)
            {
                var data = responseobject.data;
                
                // The id is the value of the first property of the data object, whatever that
                // property's key is. For example, data {"k": "12"} gives TeamId 12, because
                // Convert.ToInt32 accepts both numbers and numeric strings.
                var team = new Team {TeamId = Convert.ToInt32(((((JObject)data).First as JProperty).Value as JValue).Value), ActivityId = activityId, Name = teamName};

                //daily license confirmation
                if (responseobject.status == ErrorCodes.EXPIRED)
                {
                    // Only reached on EXPIRED, so this always stores true. An OK response leaves
                    // the stored flag as it was.
                    Settings.Instance.Expired = (responseobject.status == ErrorCodes.EXPIRED);

                    // The flag is persisted at once, before the result is returned to the caller.
                    Settings.Instance.Save();
                }

                return team;
            }

            // Failure path shared by every method: data is read as an object with errorcode and
            // errormessage, and the message has the form "code: message".
            dynamic error = (responseobject.data as JObject).GetValue("errorcode");
            dynamic errormessage = (responseobject.data as JObject).GetValue("errormessage");

            throw new ServiceErrorResponseException(error + ": " + errormessage);
        }        
        
        /// <summary>
        /// Renames an existing team on the server. It returns true on success and throws on every
        /// other outcome, so it never returns false.
        /// </summary>
        public async Task<bool> SetTeamName(Team team)
        {
            bool isApiReachable = await ConnectionServices.Instance.IsApiReachable();
            
            if (!isApiReachable)
            {
                throw new NetworkRechableException();
            }

            //create body
            var fields = new List<string> {"team_id=" + team.TeamId};

            // The name is URL-encoded so characters such as "&" or "=" cannot split the form
            // fields. For example, "A&B" is sent as "A%26B" and "Team 1" as "Team+1".
            fields.Add("team_naam=" + WebUtility.UrlEncode(team.Name));

            string body = string.Join("&", fields.ToArray());

            string endpoint = Keys.ApplicationMobileServiceTeamURL + "/SetTeamNaam";

            var apiClient = new ApiClient();
            var result =
                await apiClient.PostAsync(Settings.Instance.User.Code, endpoint, body, CancellationToken, false);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(result.Error);
            }

            if (result.Success == false)
            {
                throw new UnknownResponseException(endpoint);
            }
            
            var expandoConverter = new ExpandoObjectConverter();
            var responseobject = (BaseReponseObject) JsonConvert.DeserializeObject(result.StringContent, typeof(BaseReponseObject), expandoConverter);

            // No payload is read on success here; only the status decides the result.
            if (responseobject.status == ErrorCodes.OK || responseobject.status == ErrorCodes.EXPIRED)
            {
                //daily license confirmation
                if (responseobject.status == ErrorCodes.EXPIRED)
                {
                    Settings.Instance.Expired = (responseobject.status == ErrorCodes.EXPIRED);

                    Settings.Instance.Save();
                }

                return true;
            }

            dynamic error = (responseobject.data as JObject).GetValue("errorcode");
            dynamic errormessage = (responseobject.data as JObject).GetValue("errormessage");

            throw new ServiceErrorResponseException(error + ": " + errormessage);
        }

        /// <summary>
        /// Fetches the teams of an activity and returns them in a new collection, also stored in
        /// Teams. When the server reports no data, the returned collection is empty rather than
        /// null.
        /// </summary>
        public async Task<Collection<Team>> GetTeamsByActivityId(int activityid)
        {
            bool isApiReachable = await ConnectionServices.Instance.IsApiReachable();
            
            if (!isApiReachable)
            {
                throw new NetworkRechableException();
            }

            var endpoint = Keys.ApplicationMobileServiceTeamURL + "/GetTeams";

            var apiClient = new ApiClient();
            var result =
                await apiClient.PostAsync(Settings.Instance.User.Code, endpoint, "activiteit_id=" + (activityid), CancellationToken, false);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(result.Error);
            }

            if (result.Success == false)
            {
                throw new UnknownResponseException(endpoint);
            }
            
            var expandoConverter = new ExpandoObjectConverter();
            var responseobject = (BaseReponseObject) JsonConvert.DeserializeObject(result.StringContent, typeof(BaseReponseObject), expandoConverter);

            if (responseobject.status == ErrorCodes.OK || responseobject.status == ErrorCodes.EXPIRED)
            {
                Collection<Team> teams = new Collection<Team>();

                var data = responseobject.data;
                
                // An object payload means there are no teams (the "nodata" form), and an array
                // payload holds one object per team.
                if (data is JObject)
                {
   
                    JToken val = new JValue("");
                    
                    if (((JObject) data).TryGetValue("nodata", out val))
                    {
                        //geen data om toe te voegen
                        var nodata = ((JValue) val).Value;
                    }
                }
                else
                {
                    var array = (JArray)responseobject.data;
                    
                    
                    // Each element must be an object with team_id, team_naam and foto_id. The ids
                    // are cast straight to int.
                    foreach (var team in array)
                    {

                        var teamvalues = (JObject) team;

                        var teamid = (int) teamvalues.GetValue("team_id");
                        var teamname = (string) teamvalues.GetValue("team_naam");
                        var fotoId = (int) teamvalues.GetValue("foto_id");

                        // ActivityId comes from the argument, not the response, and the photo id
                        // is wrapped in a new TeamPhoto with only PhotoId set.
                        teams.Add(new Team()
                        {
                            ActivityId = activityid,
                                Name = teamname,
                                TeamId = teamid, 
                                Photo = new TeamPhoto()
                            {
                                PhotoId = fotoId
                            }
                            });
                    }
                }

                //daily license confirmation
                if (responseobject.status == ErrorCodes.EXPIRED)
                {
                    Settings.Instance.Expired = (responseobject.status == ErrorCodes.EXPIRED);

                    Settings.Instance.Save();
                }
                
                // Assigned only on success, so a failed call keeps the previous list.
                Teams = teams;
                return teams;
            }

            dynamic error = (responseobject.data as JObject).GetValue("errorcode");
            dynamic errormessage = (responseobject.data as JObject).GetValue("errormessage");

            throw new ServiceErrorResponseException(error + ": " + errormessage);
        }

        /// <summary>
        /// Sends a team id and photo id pair to the server. It returns true on success and throws
        /// on every other outcome.
        /// </summary>
        public async Task<bool> MarkTeamFoto(TeamPhoto teamPhoto)
        {
            bool isApiReachable = await ConnectionServices.Instance.IsApiReachable();
            
            if (!isApiReachable)
            {
                throw new NetworkRechableException();
            }

            //create body
            var fields = new List<string> {"team_id=" + teamPhoto.TeamId};

            // Both ids come from the TeamPhoto, so its TeamId must be set as well as its PhotoId.
            fields.Add("foto_id=" + teamPhoto.PhotoId);

            string body = string.Join("&", fields.ToArray());

            string endpoint = Keys.ApplicationMobileServiceTeamURL + "/MarkTeamFoto";

            var apiClient = new ApiClient();
            var result =
                await apiClient.PostAsync(Settings.Instance.User.Code, endpoint, body, CancellationToken, false);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(result.Error);
            }

            if (result.Success == false)
            {
                throw new UnknownResponseException(endpoint);
            }

            var expandoConverter = new ExpandoObjectConverter();
            var responseobject =
                (BaseReponseObject) JsonConvert.DeserializeObject(result.StringContent, typeof(BaseReponseObject),
                    expandoConverter);

            if (responseobject.status == ErrorCodes.OK ||
                responseobject.status == ErrorCodes.EXPIRED)
            {
                //daily license confirmation
                if (responseobject.status == ErrorCodes.EXPIRED)
                {
                    Settings.Instance.Expired = (responseobject.status == ErrorCodes.EXPIRED);

                    Settings.Instance.Save();
                }

                return true;
            }

            dynamic error = (responseobject.data as JObject).GetValue("errorcode");
            dynamic errormessage = (responseobject.data as JObject).GetValue("errormessage");

            throw new ServiceErrorResponseException(error + ": " + errormessage);
        }

        //send/set location for particular team
        public async Task<bool> SetLocation(Team team)
        {
            bool isApiReachable = await ConnectionServices.Instance.IsApiReachable();
            
            if (!isApiReachable)
            {
                throw new NetworkRechableException();
            }

            // The "en" culture fixes the decimal separator as a period whatever the device locale.
            // For example, 52.37 is sent as "52.37" and not as "52,37".
            var EnglishCulture = new System.Globalization.CultureInfo("en");

            //create body
            var fields = new List<string> {"team_id=" + team.TeamId};
            fields.Add("lat=" + team.LastKnownLocation.Latitude.ToString(EnglishCulture));
            fields.Add("long=" + team.LastKnownLocation.Longitude.ToString(EnglishCulture));

            string body = string.Join("&", fields.ToArray());

            string endpoint = Keys.ApplicationMobileServiceTeamURL + "/SetLocation";

            var apiClient = new ApiClient();
            var result =
                await apiClient.PostAsync(Settings.Instance.User.Code, endpoint, body, CancellationToken, false);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(result.Error);
            }

            if (result.Success == false)
            {
                throw new UnknownResponseException(endpoint);
            }
            
            var expandoConverter = new ExpandoObjectConverter();
            var responseobject = (BaseReponseObject) JsonConvert.DeserializeObject(result.StringContent, typeof(BaseReponseObject), expandoConverter);

            if (responseobject.status == ErrorCodes.OK || responseobject.status == ErrorCodes.EXPIRED)
            {
                //daily license confirmation
                if (responseobject.status == ErrorCodes.EXPIRED)
                {
                    Settings.Instance.Expired = (responseobject.status == ErrorCodes.EXPIRED);

                    Settings.Instance.Save();
                }

                return true;
            }

            dynamic error = (responseobject.data as JObject).GetValue("errorcode");
            dynamic errormessage = (responseobject.data as JObject).GetValue("errormessage");
            
            throw new ServiceErrorResponseException(error + ": " + errormessage);
        }
        
        //get last known team location
        public async Task<Location> GetLocation(Team team)
        {
            bool isApiReachable = await ConnectionServices.Instance.IsApiReachable();
            
            if (!isApiReachable)
            {
                throw new NetworkRechableException();
            }

            // Used to parse the coordinates in the response the same way SetLocation formats them.
            var EnglishCulture = new System.Globalization.CultureInfo("en");

            //create body
            var fields = new List<string> {"team_id=" + team.TeamId};
            fields.Add("last=1");

            string body = string.Join("&", fields.ToArray());

            string endpoint = Keys.ApplicationMobileServiceTeamURL + "/GetLocation";

            var apiClient = new ApiClient();
            var result =
                await apiClient.PostAsync(Settings.Instance.User.Code, endpoint, body, CancellationToken, false);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(result.Error);
            }

            if (result.Success == false)
            {
                throw new UnknownResponseException(endpoint);
            }
            
            var expandoConverter = new ExpandoObjectConverter();
            var responseobject = (BaseReponseObject) JsonConvert.DeserializeObject(result.StringContent, typeof(BaseReponseObject), expandoConverter);

            if (responseobject.status == ErrorCodes.OK || responseobject.status == ErrorCodes.EXPIRED)
            {
                Location location = null;

                var data = responseobject.data;
                
                if (data is JObject)
                {
                    JToken val = new JValue("");
                    
                    if (((JObject) data).TryGetValue("nodata", out val))
                    {
                        //geen data om toe te voegen
                        var nodata = ((JValue) val).Value;
                    }
                }
                else
                {
                    // Every element overwrites location, so when several coordinates arrive the
                    // last one in the array is returned.
                    foreach (var token in (IEnumerable) data)
                    {
                        var coordinaat = (JObject) token;

                        // A number is taken as it is; text is parsed with the same "en" culture
                        // the coordinates are sent in, whatever the phone's locale.
                        var lat = Convert.ToDouble(((JValue)coordinaat.GetValue("lat")).Value, EnglishCulture);
                        var longitude = Convert.ToDouble(((JValue)coordinaat.GetValue("long")).Value, EnglishCulture);

                        // Timestamp is the device's local time at parsing, not a time supplied by
                        // the server.
                        location = new Location
                            {Longitude = longitude, Latitude = lat, Timestamp = DateTime.Now};
                    }
                }

                //daily license confirmation
                if (responseobject.status == ErrorCodes.EXPIRED)
                {
                    // The expired flag is saved before the location is returned, even when the
                    // location is null.
                    Settings.Instance.Expired = (responseobject.status == ErrorCodes.EXPIRED);

                    Settings.Instance.Save();
                }

                return location;
            }

            dynamic error = (responseobject.data as JObject).GetValue("errorcode");
            dynamic errormessage = (responseobject.data as JObject).GetValue("errormessage");

            throw new ServiceErrorResponseException(error + ": " + errormessage);
        }
        
        /// <summary>
        /// Fetches a share URL for a team within its activity, sending both ActivityId and TeamId
        /// from the Team.
        /// </summary>
        public async Task<string> GetShareUrlByActivityId(Team team)
        {
            bool isApiReachable = await ConnectionServices.Instance.IsApiReachable();
            
            if (!isApiReachable)
            {
                throw new NetworkRechableException();
            }

            //create body
            var fields = new List<string> {"activiteit_id=" + team.ActivityId};
            fields.Add("team_id=" + team.TeamId);

            string body = string.Join("&", fields.ToArray());

            // This endpoint lives under the customer base URL, unlike the team endpoints above.
            string endpoint = Keys.ApplicationMobileServiceCustomerURL + "/GetShareURL";

            var apiClient = new ApiClient();
            var result =
                await apiClient.PostAsync(Settings.Instance.User.Code, endpoint, body, CancellationToken, false);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(result.Error);
            }

            if (result.Success == false)
            {
                throw new UnknownResponseException(endpoint);
            }
            
            var expandoConverter = new ExpandoObjectConverter();
            var responseobject = (BaseReponseObject) JsonConvert.DeserializeObject(result.StringContent, typeof(BaseReponseObject), expandoConverter);

            if (responseobject.status == ErrorCodes.OK || responseobject.status == ErrorCodes.EXPIRED)
            {
                string url = null;

                var data = responseobject.data;
                
                // Only an object payload can yield a URL. The "nodata" form or a non-object
                // payload leaves url null, and that null is what the caller receives.
                if (data is JObject)
                {
                    JToken val = new JValue("");
                    
                    if (((JObject) data).TryGetValue("nodata", out val))
                    {
                        //geen data om toe te voegen
                        var nodata = ((JValue) val).Value;
                    }
                    else
                    {
                        var urlresponse = (JObject) data;

                        // The explicit string cast takes the "url" property of the data object.
                        url = (string) urlresponse.GetValue("url");
                        
                    }
                }

                //daily license confirmation
                if (responseobject.status == ErrorCodes.EXPIRED)
                {
                    Settings.Instance.Expired = (responseobject.status == ErrorCodes.EXPIRED);

                    Settings.Instance.Save();
                }

                // Returned after the expired flag is handled, so the flag is saved before the
                // caller gets the URL.
                return url;
            }

            dynamic error = (responseobject.data as JObject).GetValue("errorcode");
            dynamic errormessage = (responseobject.data as JObject).GetValue("errormessage");

            throw new ServiceErrorResponseException(error + ": " + errormessage);
        }
    }
}
