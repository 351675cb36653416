/*
 * Base for entities that own a cover photo and a photo gallery tied to an activity id. Subclasses
 * decide in AddPhoto how a new local photo is built, while Refresh pulls the activity's photos
 * from PhotoAlbumServices and prepends any that are missing.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace GaltaRo.Shared
{
	public abstract class BussinesEntity: Entity
	{
		TeamPhoto _photo = new TeamPhoto ();
		ObservableCollection<TeamPhoto> _photoGallery = new ObservableCollection<TeamPhoto> ();
		// The name is kept as stored: Client.Name adds a mark for active clients when read.
		[JsonProperty ("Name")]
		string _name;
		int _activityid;

		public BussinesEntity ()
		{
			PhotoGallery = new ObservableCollection<TeamPhoto> ();
		}

		public abstract TeamPhoto AddPhoto (string filePath, string thumbnailPath, string tilePath, Location location);

		[JsonIgnore]
		public virtual string Name {
			get { 
				return _name; 
			}
			set {
				SetPropertyChanged (ref _name, value);
			}
		}

		public int ActivityId {
			get { 
				return _activityid;
			}
			set {
				SetPropertyChanged (ref _activityid, value);
			}
		}

		public TeamPhoto Photo {
			get { 
				return _photo; 
			}
			set {
				SetPropertyChanged (ref _photo, value);
			}
		}

		public ObservableCollection<TeamPhoto> PhotoGallery {
			get { 
				return _photoGallery;
			}
			set {
				SetPropertyChanged (ref _photoGallery, value);
			}
		}

		/// <summary>
		/// Requests only photos the gallery does not already contain, each at LoRes; a null result
		/// is skipped. Every fetched photo is inserted at index 0, so the last one fetched ends up
		/// first.
		/// </summary>
		public async Task Refresh ()
		{
			var photos = await PhotoAlbumServices.Instance.GetPhotosByActivityId (ActivityId);

			foreach (var photo in photos) {
				
				if (!PhotoGallery.Contains (photo)) {
					
					var hiResPhoto = await PhotoAlbumServices.Instance.GetFoto (photo.PhotoId, Resources.PHOTO_RESOLUTION.LoRes);

					if (hiResPhoto != null) {
						// Id is the bare file name, so "dir/IMG_12.jpg" gives "IMG_12".
						hiResPhoto.Id = Path.GetFileNameWithoutExtension (Path.GetFileName (photo.FilePath));
						hiResPhoto.Location = photo.Location;
						hiResPhoto.TeamId = photo.TeamId;
						hiResPhoto.ActivityId = ActivityId;
						// Reads the field rather than Name, so a Client's active mark never lands
						// in TeamName.
						hiResPhoto.TeamName = _name;

						PhotoGallery.Insert (0, hiResPhoto);
					}
				}
			}
		}
	}
}
