/*
 * Holds a team's display and location data, with each property setter routing its new value
 * through the inherited SetPropertyChanged together with a reference to its backing field.
 * AddPhoto turns a set of file paths and a location into a TeamPhoto that is tagged with this
 * team's identity and appended to PhotoGallery.
 */
using Xamarin.Forms;
using Plugin.Connectivity;
using Plugin.Permissions.Abstractions;
using Plugin.Geolocator;

namespace GaltaRo.Shared
{
    public class Team : BussinesEntity
    {
        #region Private fields
        /// <summary>
        /// A new Team starts with this thumbnail value until a caller assigns another one.
        /// </summary>
        string _thumbnail = "ellipse";
        int _teamid;
        Location _location;
        string _shareUrl;
        bool _expired;
        #endregion

        #region Public properties
        public string Thumbnail { 
            get { return _thumbnail; } 
            set { SetPropertyChanged(ref _thumbnail, value); }
        }

        public int TeamId {
            get {
                return _teamid;
            }
            set {
                SetPropertyChanged(ref _teamid, value);
            }
        }

        public Location LastKnownLocation {
            get {
                return _location;
            }
            set {
                SetPropertyChanged(ref _location, value);
            }
        }

        public string ShareUrl {
            get {
                return _shareUrl;
            }
            set {
                SetPropertyChanged(ref _shareUrl, value);
            }
        }
        public bool Expired {
            get {
                return _expired;
            }
            set {
                SetPropertyChanged(ref _expired, value);
            }
        }
        #endregion

        #region Constructors
        public Team ()
        {
        }
        #endregion


        /// <summary>
        /// Only file names are kept, with the directories removed; for example, a filePath of
        /// "/data/photos/abc.jpg" gives a FilePath of "abc.jpg" and an Id of "abc". Name, TeamId
        /// and ActivityId are copied in so the photo records which team and activity it belongs to.
        /// </summary>
        public override TeamPhoto AddPhoto(string filePath, string thumbnailPath, string tilePath,Location location)
		{
			TeamPhoto photo = new TeamPhoto
            {
                Id = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(filePath)),
                FilePath = System.IO.Path.GetFileName(filePath),
                ThumbnailPath = System.IO.Path.GetFileName(thumbnailPath),
                TitlePath = System.IO.Path.GetFileName(tilePath),
                Location = location,
                TeamName = Name,
                TeamId = TeamId,
                ActivityId = ActivityId
            };
            // The photo is added to the gallery before it is returned.
            PhotoGallery.Add(photo);
            return photo;
		}
    }
}
