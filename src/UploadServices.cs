/*
 * Uploads unsent team photos, both high-res and thumbnail, and records which ones were sent.
 * UploadPhotos refuses to run twice at once or without a user. It resets the counters, with Count
 * taken from NumberOfPhotos, and sends START_UPLOAD. It then walks every client's gallery for a
 * supervisor, or the team gallery once for anyone else, sending UPDATE_PROGRESS for each photo it
 * can reach the API for. A failing photo adds to Errors and LastError without stopping the run.
 * The run ends by saving Settings and sending END_UPLOAD.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using GaltaRo.Shared;
using System.IO;
using System;

namespace GaltaRo.Shared
{
    public class UploadServices
    {
        private static UploadServices _instance;

        public static UploadServices Instance => _instance ?? (_instance = new UploadServices());

        /// <summary>
        /// These message names go out with this instance as sender, so listeners can read Index,
        /// Count, Errors and LastError when they arrive.
        /// </summary>
        public static string START_UPLOAD = "start_upload";
        public static string UPDATE_PROGRESS = "update_progress";
        public static string END_UPLOAD = "end_upload";

        /// <summary>
        /// Index is 1-based: at the first UPDATE_PROGRESS it is 1, and it rises only after a photo
        /// is processed.
        /// </summary>
        int index = 1;
        bool isUploading;
        int errors = 0;
        int cnt = 0;
        string errMsg;

        public int Index => index;
        public int Errors => errors;
        public string LastError => errMsg;
        public int Count => cnt;

        public bool IsUploading => isUploading;

        public UploadServices()
        {
        
        }

        /// <summary>
        /// Runs at the start of each upload, so Count reflects the photos unsent at that moment and
        /// counters from earlier runs are cleared.
        /// </summary>
        void reset()
        {
            errors = 0;
            index = 1;
            cnt = NumberOfPhotos();
        }

        /// <summary>
        /// Counts photos with either resolution still unsent; with no user, or with an empty client
        /// list, the result is 0.
        /// </summary>
        public int NumberOfPhotos()
        {
            var cnt = 0;
            if (Settings.Instance.User == null)
            {
                return cnt;
            }
            else
            {
                // ToList copies the clients, so the loop walks a snapshot rather than the live
                // collection.
                var clientList = new ReadOnlyCollection<Client>(Settings.Instance.Clients.ToList());
                foreach (var client in clientList)
                {
                    // Example: a supervisor with two clients having 3 and 2 unsent photos gets 5;
                    // a team member with 4 unsent team photos gets 4, even with two clients.
                    var userPhotoList = Settings.Instance.User.IsSupervisor == true ?
                                       new ReadOnlyCollection<TeamPhoto>(client.PhotoGallery
                                                                        .Where(p => p.HiResSendedToServer == false || p.LoResSendedToServer == false)
                                                                        .ToList()) :
                                       new ReadOnlyCollection<TeamPhoto>(Settings.Instance.Team.PhotoGallery
                                                                        .Where(p => p.HiResSendedToServer == false || p.LoResSendedToServer == false)
                                                                        .ToList());

                    cnt += userPhotoList.Count;
                    // Anyone but a supervisor has one team gallery, whatever the number of clients.
                    if (Settings.Instance.User.IsSupervisor == false) break;
                }

                return cnt;
            }
        }

        public async Task<bool> UploadPhotos(bool delete = false, bool showNoPhotos = true, bool force = false)
        {
            // A call made while a run is in progress returns false at once, so the same photos are
            // not sent by two runs.
            if (isUploading)
            {
                return false;
            }

            if (Settings.Instance.User == null)
            {
                return false;
            }

            // Set before the try, so the finally clears it on every exit.
            isUploading = true;

            try
            {
                reset();

                MessagingCenter.Send(this, START_UPLOAD);

                var clientList = new ReadOnlyCollection<Client>(Settings.Instance.Clients.ToList());
                foreach (var client in clientList)
                {
                    var userPhotoList = Settings.Instance.User.IsSupervisor == true ?
                                        new ReadOnlyCollection<TeamPhoto>(client.PhotoGallery
                                                                         .Where(p => p.HiResSendedToServer == false || p.LoResSendedToServer == false)
                                                                         .ToList()) :
                                        new ReadOnlyCollection<TeamPhoto>(Settings.Instance.Team.PhotoGallery
                                                                         .Where(p => p.HiResSendedToServer == false || p.LoResSendedToServer == false)
                                                                         .ToList());

                    foreach (var photo in userPhotoList)
                    {
                        // Reachability is checked before every photo. With no connection, each
                        // photo adds one error and is skipped without advancing Index.
                        var isReachable = await ConnectionServices.Instance.IsApiReachable();
                        if (!isReachable)
                        {                            
                            errMsg = "Geen internet verbinding";
                            errors++;
                            continue;
                        }

                        MessagingCenter.Send(this, UPDATE_PROGRESS);

                        try
                        {
                            if (photo.FilePath != null)
                            {
                                // The high-res file goes out only over WiFi unless force is set.
                                // Otherwise its flag stays false, so the photo is counted and
                                // retried in later runs, while the thumbnail below is still sent.
                                if (ConnectionServices.Instance.IsWifiEnabled() || force)
                                {                                    
                                    if (File.Exists(Path.Combine(Keys.BasePath, photo.FilePath)))
                                    {   
                                        if (photo.HiResSendedToServer == false)
                                        {
                                            // PhotoId takes the value SendPhoto returns, and a
                                            // thumbnail send below overwrites it.
                                            photo.PhotoId = await PhotoAlbumServices.Instance
                                                                                    .SendPhoto(photo.ActivityId, 
                                                                                               photo, 
                                                                                               PHOTO_RESOLUTION.HiRes                                                                                               
                                                                                               );

                                            // The flag is set only after SendPhoto returns; if it
                                            // throws, the flag stays false and the photo is
                                            // retried next run.
                                            photo.HiResSendedToServer = true;
                                        }

                                        // With delete set, the file is removed whenever it exists
                                        // on this path, including when it was sent in an earlier
                                        // run.
                                        if (delete)
                                        {   
                                            File.Delete(Path.Combine(Keys.BasePath, photo.FilePath));
                                        }
                                    }
                                    else
                                    {                                        
                                        // A missing local file is marked as sent, so the photo
                                        // drops out of later counts and is not retried.
                                        photo.HiResSendedToServer = true; 
                                    }
                                }

                                if (File.Exists(Path.Combine(Keys.BasePath, photo.ThumbnailPath)))
                                {
                                    if (photo.LoResSendedToServer == false)
                                    {
                                        photo.PhotoId = await PhotoAlbumServices.Instance
                                                                                .SendPhoto(photo.ActivityId, 
                                                                                           photo, 
                                                                                           PHOTO_RESOLUTION.LoRes                                                                                              
                                                                                           );
                                        photo.LoResSendedToServer = true;
                                    }

                                    if (delete)
                                    {                                        
                                        File.Delete(Path.Combine(Keys.BasePath, photo.ThumbnailPath));
                                    }
                                }
                                else
                                {                                    
                                    photo.LoResSendedToServer = true;                                   
                                }

                                //update user/supervisor bitmap   
                                if (photo.Id == client.Photo.Id)
                                {                                    
                                    // The match is by Id, and client.Photo, not the gallery entry,
                                    // is passed on.
                                    await UsermodelServices.Instance.MarkClientFoto(client.Photo);
                                }
                                
                                // Every team whose picture has this Id is marked, so more than one
                                // team can match.
                                foreach (var team in client.Teams)
                                {
                                    if (team.Photo.Id == photo.Id)
                                    {                                        
                                        await TeamsServices.Instance.MarkTeamFoto(team.Photo);
                                    }
                                }                               
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is recorded, Index still advances, and the loop goes on to
                            // the next photo.
                            errMsg = ex.Message;
                            errors++;
                        }

                        index++;
                    }
                    // The team gallery goes out once, as NumberOfPhotos counts it.
                    if (Settings.Instance.User.IsSupervisor == false) break;
                }
                
                // The sent flags are persisted once, after all clients; an escaping exception
                // saves them and sends END_UPLOAD in the catch below.
                Settings.Instance.Save();

                MessagingCenter.Send(this, END_UPLOAD);
                // True is returned even when Errors is above zero, so per-photo failures show only
                // in Errors and LastError.
                return true;
            }
            catch (Exception ex)
            {
                // Reached by exceptions outside the per-photo try, such as from reading the
                // galleries or from Save, and the run reports false.
                errMsg = ex.Message;
                errors++;
                Settings.Instance.Save();
                MessagingCenter.Send(this, END_UPLOAD);
                return false;
            }
            finally
            {
                isUploading = false;
            }
        }
    }
}
