/*
 * Wraps the app's supervisor and customer web calls, and each call first checks that the API is
 * reachable. It then posts a form-encoded body with the logged-in user's code through ApiClient
 * and parses the reply as a BaseReponseObject, treating status OK or EXPIRED as success. An
 * EXPIRED status is written to Settings.Expired and saved, and error replies become
 * ServiceErrorResponseException. All calls share one cancellation source that CancelTasks can
 * trip. GetCustomersByDate also pulls photos and teams from the other singleton services and
 * caches the sorted client list both here and in Settings.
 */
using System.Collections.ObjectModel;
using System.Threading;
using GaltaRo.Shared;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;


[assembly: Dependency(typeof(UsermodelServices))]
namespace GaltaRo.Shared
{
    public class UsermodelServices
    {
        /// <summary>
        /// Shared by every request in this class; CancelTasks replaces it after cancelling, so it
        /// always belongs to the current batch of calls.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private static UsermodelServices _instance;
        /// <summary>
        /// Lazily created on first access; the Dependency attribute above also lets Xamarin's
        /// DependencyService build instances through the public constructor.
        /// </summary>
        public static UsermodelServices Instance => _instance ?? (_instance = new UsermodelServices());
        /// <summary>
        /// Starts from the clients last stored in Settings and is replaced wholesale by
        /// GetCustomersByDate, so the app can show a list before the first fetch finishes.
        /// </summary>
        public Collection<Client> Clients { get; set; }

        public UsermodelServices()
        {
            // When nothing has been stored yet, an empty collection is used so callers can
            // enumerate Clients without a null check.
            if (Settings.Instance.PossibleClients != null)
            {
                Clients = new Collection<Client>(Settings.Instance.PossibleClients);
            }
            else
            {
                Clients = new Collection<Client>();
            }
        }

        /// <summary>
        /// Read fresh on each request, so a call started after CancelTasks gets the new,
        /// uncancelled token, while calls still running keep the old one.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get
            {
                return _cancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Cancels every request that holds the current token, then swaps in a new source so later
        /// requests are not cancelled straight away.
        /// </summary>
        public virtual void CancelTasks()
        {
            if (!_cancellationTokenSource.IsCancellationRequested)
            {
                // A token that comes from a CancellationTokenSource reports CanBeCanceled as true,
                // so this branch is taken whenever no cancel has been requested yet.
                if (CancellationToken.CanBeCanceled)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource = new CancellationTokenSource();
                }
            }
        }

        /* Login functionality
         */
        public async Task<UserModel> Login(string id)
        {
            // When offline, returns the user cached in Settings instead of asking the server, so
            // this call never throws for lack of a network.
            bool result = await ConnectionServices.Instance.IsApiReachable();
            if (!result)
            {
                return Settings.Instance.User;
            }

            string url = Keys.ApplicationMobileServiceAuthenticateURL;
            var client = new ApiClient();
            // The id entered by the user is sent as the credential in place of a stored user code,
            // and there is no body.
            ApiContentResult content = await client.PostAsync(id, url, null, CancellationToken, false);

            // A transport failure and any status other than OK or EXPIRED both give null, so
            // callers can only test for null to detect a failed login.
            if (content.Success)
            {
                var Converter = new ExpandoObjectConverter();
                BaseReponseObject responseObject = JsonConvert.DeserializeObject<BaseReponseObject>(content.StringContent, Converter);
                if (responseObject.status == ErrorCodes.OK || responseObject.status == ErrorCodes.EXPIRED)
                {
                    // The user id is the value of the first property of the data object, e.g. data
                    // {"id":"42"} gives Id "42"; because of the as string cast, a non-string value
                    // gives a null Id.
                    UserModel user = new UserModel() { Id = (((responseObject.data as JObject).First as JProperty).Value as JValue).Value as string, Code = id };
                    // Expired is only ever set to true here; an OK login leaves any earlier true
                    // value as it is.
                    if (responseObject.status == ErrorCodes.EXPIRED)
                    {
                        Settings.Instance.Expired = responseObject.status == ErrorCodes.EXPIRED;
                        Settings.Instance.Save();
                    }
                    return user;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /*
         * Get the possible Customers for a given relid (Example: the supervisor: his relation id can give a list of all subordinate
         * workers relationids)
         * 
         */
        public async Task<Collection<Client>> GetCustomersByDate(DateTime date)
        {
            // Unlike Login, every other call throws when offline rather than falling back to
            // cached data.
            bool result = await ConnectionServices.Instance.IsApiReachable();
            if (!result)
            {
                throw new NetworkRechableException();
            }

            // Sends the date as year-month-day with two-digit month and day, for example
            // "datum=2024-03-05"; the time of day is dropped.
            List<String> parameters = new List<string>() { "datum=" + date.ToString("yyyy-MM-dd") };
            string paramdata = String.Join("&", parameters.ToArray());
            string endpoint = Keys.ApplicationMobileServiceSupervisorURL + "/GetRelaties";
            var client = new ApiClient();
            ApiContentResult content = await client.PostAsync(Settings.Instance.User.Code, endpoint, paramdata, CancellationToken);
            // Any HTTP status other than 200 throws with ApiClient's error text; a 200 whose
            // Success flag is false falls to the last else and throws with the endpoint instead.
            if (content.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(content.Error);
            }
            else if (content.Success)
            {
                var Converter = new ExpandoObjectConverter();
                BaseReponseObject responseObject = JsonConvert.DeserializeObject<BaseReponseObject>(content.StringContent, Converter);
                if (responseObject.status == ErrorCodes.OK || responseObject.status == ErrorCodes.EXPIRED)
                {
                    Collection<Client> possibleClients = new Collection<Client>();
                    // An object in data means there are no rows (the "nodata" marker), so the list
                    // stays empty; any other data must be an array of client rows.
                    if (responseObject.data is JObject)
                    {
                        if ((responseObject.data as JObject).TryGetValue("nodata", out JToken nodata))
                        {
                            var value = (nodata as JValue).Value;
                        }
                    }
                    else
                    {
                        foreach (var item in (responseObject.data as JArray))
                        {
                            JObject tempItem = item as JObject;
                            JToken activityid = tempItem.GetValue("activiteit_id");
                            JToken relationid = tempItem.GetValue("relatie_id");
                            JToken relationname = tempItem.GetValue("relatie_naam");
                            // foto_id and expired are cast straight to int, while the two ids
                            // arrive as strings and go through int.Parse, so a non-numeric id
                            // string throws FormatException.
                            int photoid = (int)tempItem.GetValue("foto_id");
                            int expired = (int)tempItem.GetValue("expired");
                            // Only an expired value of exactly 1 marks the client as expired.
                            // Photo holds just the id for now and is replaced by the full photo
                            // further down.
                            possibleClients.Add(new Client() { ActivityId = int.Parse((string)activityid), RelationId = int.Parse((string)relationid), Name = (string)relationname, IsExpired = expired == 1, Photo = new TeamPhoto() { PhotoId = photoid }});
                           

                        }
                    }

                    if (responseObject.status == ErrorCodes.EXPIRED)
                    {
                        Settings.Instance.Expired = responseObject.status == ErrorCodes.EXPIRED;
                        Settings.Instance.Save();
                    }
                    List<Client> tmp = possibleClients.ToList();
                    // Ordinal comparison sorts by character code, so uppercase keys come before
                    // lowercase ones, e.g. "Zeta" sorts ahead of "alpha".
                    tmp.Sort(delegate (Client x, Client y)
                    {
                        return string.Compare(x.SortKey, y.SortKey, StringComparison.Ordinal);
                    });


                    // Each request is awaited in turn, so with 3 clients that have 2 teams each
                    // this makes 3 client photo calls, 3 team list calls and 6 team photo calls,
                    // one after another.
                    foreach (Client customer in tmp)
                    {
                        TeamPhoto clientPhoto = await PhotoAlbumServices.Instance.GetFoto(customer.Photo.PhotoId,PHOTO_RESOLUTION.LoRes);
                        // When no photo comes back, the placeholder with only the PhotoId is kept,
                        // so Photo is never null after this loop.
                        if (clientPhoto != null)
                        {
                            // Copies the client's name and activity id onto the photo so the photo
                            // can be shown and linked without looking the client up again.
                            clientPhoto.TeamName = customer.Name;
                            clientPhoto.TeamId = customer.ActivityId;
                            customer.Photo = clientPhoto;
                        }
                        // Replaces Teams with whatever TeamsServices returns; the loop below then
                        // enumerates it and reads each team's Photo.PhotoId.
                        customer.Teams = await TeamsServices.Instance.GetTeamsByActivityId(customer.ActivityId);
                        foreach(Team team in customer.Teams)
                        {
                            TeamPhoto teamPhoto = await PhotoAlbumServices.Instance.GetFoto(team.Photo.PhotoId, PHOTO_RESOLUTION.LoRes);
                            if (teamPhoto != null)
                            {
                                teamPhoto.TeamName = team.Name;
                                teamPhoto.TeamId = team.ActivityId;
                                team.Photo = teamPhoto;
                            }
                        }
                    }


                    // Clients is only swapped in after all photos and teams are loaded, so a
                    // failure part way leaves the previous list in place.
                    Clients = new Collection<Client>(tmp);
                    // Stores the sorted list in Settings so the constructor can rebuild Clients
                    // from it on the next start.
                    Settings.Instance.PossibleClients = tmp;
                    return Clients;
                }
                else
                {
                    // Error replies carry an object with errorcode and errormessage, and they are
                    // joined as "code: message" in the exception text.
                    var errorcode = (responseObject.data as JObject).GetValue("errorcode");
                    var errortext = (responseObject.data as JObject).GetValue("errormessage");
                    throw new ServiceErrorResponseException(string.Format("{0}: {1}", errorcode, errortext));
                }
            }
            else
            {
                throw new UnknownResponseException(endpoint);
            }
        }


        /// <summary>
        /// The reply carries no data that is used; the method returns true or throws, never false.
        /// </summary>
        public async Task<bool> SetActivityExpired(int activityid)
        {
            bool result = await ConnectionServices.Instance.IsApiReachable();
            if (!result)
            {
                throw new NetworkRechableException();
            }

            List<String> parameters = new List<string>() { "activiteit_id=" + activityid};
            string paramdata = String.Join("&", parameters.ToArray());
            string endpoint = Keys.ApplicationMobileServiceSupervisorURL + "/SetExpired";
            var client = new ApiClient();
            ApiContentResult content = await client.PostAsync(Settings.Instance.User.Code, endpoint, paramdata, CancellationToken);
            if (content.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(content.Error);
            }
            else if (content.Success)
            {
                var Converter = new ExpandoObjectConverter();
                BaseReponseObject responseObject = JsonConvert.DeserializeObject<BaseReponseObject>(content.StringContent, Converter);
                if (responseObject.status == ErrorCodes.OK || responseObject.status == ErrorCodes.EXPIRED)
                {
                    // Sets the app-wide Expired flag whichever activity id was sent, and whether
                    // the status was OK or EXPIRED.
                    Settings.Instance.Expired = true;
                    Settings.Instance.Save();
                    return true;
                    
                }
                else
                {
                    var errorcode = (responseObject.data as JObject).GetValue("errorcode");
                    var errortext = (responseObject.data as JObject).GetValue("errormessage");
                    throw new ServiceErrorResponseException(string.Format("{0}: {1}", errorcode, errortext));
                }
            }
            else
            {
                throw new UnknownResponseException(endpoint);
            }
        }

        /// <summary>
        /// Mirrors SetActivityExpired against the UnSetExpired endpoint and clears the shared flag
        /// instead of setting it.
        /// </summary>
        public async Task<bool> ReopenActivity(int activityid)
        {
            bool result = await ConnectionServices.Instance.IsApiReachable();
            if (!result)
            {
                throw new NetworkRechableException();
            }

            List<String> parameters = new List<string>() { "activiteit_id=" + activityid };
            string paramdata = String.Join("&", parameters.ToArray());
            string endpoint = Keys.ApplicationMobileServiceSupervisorURL + "/UnSetExpired";
            var client = new ApiClient();
            ApiContentResult content = await client.PostAsync(Settings.Instance.User.Code, endpoint, paramdata, CancellationToken);
            if (content.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(content.Error);
            }
            else if (content.Success)
            {
                var Converter = new ExpandoObjectConverter();
                BaseReponseObject responseObject = JsonConvert.DeserializeObject<BaseReponseObject>(content.StringContent, Converter);
                if (responseObject.status == ErrorCodes.OK || responseObject.status == ErrorCodes.EXPIRED)
                {
                    // Expired is cleared even when the server answers with status EXPIRED, because
                    // both success statuses take this branch.
                    Settings.Instance.Expired = false;
                    Settings.Instance.Save();
                    return true;

                }
                else
                {
                    var errorcode = (responseObject.data as JObject).GetValue("errorcode");
                    var errortext = (responseObject.data as JObject).GetValue("errormessage");
                    throw new ServiceErrorResponseException(string.Format("{0}: {1}", errorcode, errortext));
                }
            }
            else
            {
                throw new UnknownResponseException(endpoint);
            }
        }



        /*
         * Get the user info for a given activityid (Supervisor provides the activityid via the dropdown combox)
         * 
         */

        public async Task<Client> GetUserInfoByActivityId(int activityid)
        {
            bool result = await ConnectionServices.Instance.IsApiReachable();
            if (!result)
            {
                throw new NetworkRechableException();
            }

            string endpoint = Keys.ApplicationMobileServiceCustomerURL + "/GetKlantData";
            var client = new ApiClient();
            // The body is built inline here, as a single "activiteit_id=" field, instead of
            // through a parameter list.
            ApiContentResult content = await client.PostAsync(Settings.Instance.User.Code, endpoint, "activiteit_id=" + activityid, CancellationToken);

            if (content.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(content.Error);
            }
            else if (content.Success)
            {
                var Converter = new ExpandoObjectConverter();
                BaseReponseObject responseObject = JsonConvert.DeserializeObject<BaseReponseObject>(content.StringContent, Converter);
                if (responseObject.status == ErrorCodes.OK || responseObject.status == ErrorCodes.EXPIRED)
                {
                    // Starts the client from the requested activity id alone; Name and
                    // SupervisorTelephoneNumber are only filled if the server returns rows.
                    Client customer = new Client() { ActivityId = activityid};
                    if (responseObject.data is JObject)
                    {
                        if ((responseObject.data as JObject).TryGetValue("nodata", out JToken nodata))
                        {
                            var value = (nodata as JValue).Value;
                        }
                    }
                    else
                    {
                        // Each row overwrites Name, so with several rows the last row's
                        // bedrijfsnaam wins, and with the nodata object Name stays unset.
                        foreach (var item in (dynamic)responseObject.data)
                        {
                            JObject tempitem = item as JObject;
                            var _bedrijfsnaam = tempitem.GetValue("bedrijfsnaam");
                            // Goes through the token's ToString, so a JSON string gives its plain
                            // text and other JSON values give their JSON text.
                            var bedrijfsnaam = Convert.ToString(((dynamic)_bedrijfsnaam).ToString());
                            customer.Name = bedrijfsnaam;
                        }
                    }

                    // Runs only after the customer data succeeded; any exception from the
                    // supervisor call propagates and no client is returned.
                    await GetSupervisorInfoByActivityId(activityid, customer);
                    // The Expired flag is saved after the supervisor call, which may already have
                    // saved it from its own reply.
                    if (responseObject.status == ErrorCodes.EXPIRED)
                    {
                        Settings.Instance.Expired = responseObject.status == ErrorCodes.EXPIRED;
                        Settings.Instance.Save();
                    }

                    return customer;

                }
                else
                {
                    var errorcode = (responseObject.data as JObject).GetValue("errorcode");
                    var errortext = (responseObject.data as JObject).GetValue("errormessage");
                    throw new ServiceErrorResponseException(string.Format("{0}: {1}", errorcode, errortext));
                }
            }
            else
            {
                throw new UnknownResponseException(endpoint);
            }
        }

        /*
        * Get the user sipervisor info for a given activityid (Supervisor provides the activityid via the dropdown combox)
        * 
        */
        private async Task<bool> GetSupervisorInfoByActivityId(int activityid, Client clientInfo)
        {
            bool result = await ConnectionServices.Instance.IsApiReachable();
            if (!result)
            {
                throw new NetworkRechableException();
            }

            string endpoint = Keys.ApplicationMobileServiceCustomerURL + "/GetSVinfo";
            var client = new ApiClient();
            ApiContentResult content = await client.PostAsync(Settings.Instance.User.Code, endpoint, "activiteit_id=" + activityid, CancellationToken);
            if (content.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(content.Error);
            }
            else if (content.Success)
            {
                var Converter = new ExpandoObjectConverter();
                BaseReponseObject responseObject = JsonConvert.DeserializeObject<BaseReponseObject>(content.StringContent, Converter);
                if (responseObject.status == ErrorCodes.OK || responseObject.status == ErrorCodes.EXPIRED)
                {
                    if (responseObject.data is JObject)
                    {
                        if ((responseObject.data as JObject).TryGetValue("nodata", out JToken nodata))
                        { 
                            var value = (nodata as JValue).Value;
                        }
                    }
                    else
                    { 
                        foreach (var item in (dynamic)responseObject.data)
                        {
                            JObject tempitem = item as JObject;
                            JToken _mobiel = tempitem.GetValue("mobiel");
                            // Rows without a mobiel field are skipped, so the last row that has
                            // one sets the number, and with no rows the number is left unchanged.
                            if (_mobiel != null)
                            {
                                clientInfo.SupervisorTelephoneNumber = (string)_mobiel;
                            }
                        }
                    }

                    if (responseObject.status == ErrorCodes.EXPIRED)
                    {
                        Settings.Instance.Expired = responseObject.status == ErrorCodes.EXPIRED;
                        Settings.Instance.Save();
                    }
                    return true;

                }
                else
                {
                    var errorcode = (responseObject.data as JObject).GetValue("errorcode");
                    var errortext = (responseObject.data as JObject).GetValue("errormessage");
                    throw new ServiceErrorResponseException(string.Format("{0}: {1}", errorcode, errortext));
                }
            }
            else
            {
                throw new UnknownResponseException(endpoint);
            }
        }

        /// <summary>
        /// Only the photo's PhotoId is sent; the rest of the TeamPhoto is not used, and the method
        /// returns true or throws.
        /// </summary>
        public async Task<bool> MarkClientFoto(TeamPhoto teamPhoto)
        {
            bool result = await ConnectionServices.Instance.IsApiReachable();
            if (!result)
            {
                throw new NetworkRechableException();
            }

            List<String> parameters = new List<string>() { "foto_id=" + teamPhoto.PhotoId };
            string paramdata = String.Join("&", parameters.ToArray());
            string endpoint = Keys.ApplicationMobileServiceSupervisorURL + "/MarkKlantFoto";
            var client = new ApiClient();
            ApiContentResult content = await client.PostAsync(Settings.Instance.User.Code, endpoint, paramdata, CancellationToken);
            if (content.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new UnknownResponseException(content.Error);
            }
            else if (content.Success)
            {
                var Converter = new ExpandoObjectConverter();
                BaseReponseObject responseObject = JsonConvert.DeserializeObject<BaseReponseObject>(content.StringContent, Converter);
                if (responseObject.status == ErrorCodes.OK || responseObject.status == ErrorCodes.EXPIRED)
                {
                    // Apart from saving the Expired flag, a successful mark leaves local state
                    // untouched, so callers must update any cached photo themselves.
                    if (responseObject.status == ErrorCodes.EXPIRED)
                    {
                        Settings.Instance.Expired = responseObject.status == ErrorCodes.EXPIRED;
                        Settings.Instance.Save();
                    }
                    return true;

                }
                else
                {
                    var errorcode = (responseObject.data as JObject).GetValue("errorcode");
                    var errortext = (responseObject.data as JObject).GetValue("errormessage");
                    throw new ServiceErrorResponseException(string.Format("{0}: {1}", errorcode, errortext));
                }
            }
            else
            {
                throw new UnknownResponseException(endpoint);
            }
        }

    }
}
