/*
 * Client entity whose identity is its RelationId: equality and hashing use only that number.
 * IsActive checks membership in Settings.Instance.Clients on every read, and that flag prefixes
 * Name with "*" and SortKey with "0", while photos added here take the unmarked name.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;

using Newtonsoft.Json;

namespace GaltaRo.Shared
{
	public class Client : BussinesEntity, IEquatable<Client>
	{
		bool _isExpired;
		string _supervisorTelephoneNumber = "0031600000000";
		int _realtionid;
		Collection<Team> _teams = new Collection<Team> ();

		public bool IsActive => Settings.Instance.Clients.Contains (this);

		/// <summary>
		/// A "0" prefix sorts active clients ahead of names that start with a letter, so "0Zeta"
		/// comes before "Alpha".
		/// </summary>
		public string SortKey {
			get { 
				return IsActive ? "0" + base.Name : base.Name; 
			}
		}

		public bool IsExpired {
			get { 
				return _isExpired;
			}
			set {
				SetPropertyChanged (ref _isExpired, value);
			}
		}

		public override string Name {
			get {
				return  IsActive ? "*" + base.Name : base.Name;
			}
			set {
				base.Name = value;
			}
		}

		public int RelationId {
			get {
				return _realtionid;
			}
			set {
				SetPropertyChanged (ref _realtionid, value);
			}
		}

		public string SupervisorTelephoneNumber {
			get {
				return _supervisorTelephoneNumber;
			}
			set {
				SetPropertyChanged (ref _supervisorTelephoneNumber, value);
			}
		}

		/// <summary>
		/// Keeps only file names, not directories, and appends to the end of the gallery, unlike
		/// Refresh, which prepends; TeamId takes the ActivityId.
		/// </summary>
		public override TeamPhoto AddPhoto (string filePath, string thumbnailPath, string tilePath, Location location)
		{
			var newPhoto = new TeamPhoto {
				Id = Path.GetFileNameWithoutExtension (Path.GetFileName (filePath)),
				FilePath = Path.GetFileName (filePath),
				ThumbnailPath = Path.GetFileName (thumbnailPath),
				TitlePath = Path.GetFileName (tilePath),
				Location = location,
				TeamName = base.Name,
				TeamId = ActivityId,
				ActivityId = ActivityId
			};

			PhotoGallery.Add (newPhoto);

			return newPhoto;
		}

		public Collection<Team> Teams {
			get { 
				return _teams; 
			}
			set {
				SetPropertyChanged (ref _teams, value);
			}
		}

		public override int GetHashCode ()
		{
			return RelationId.GetHashCode ();
		}

		/// <summary>
		/// other must be non-null; two clients with the same RelationId are equal whatever their
		/// names.
		/// </summary>
		public bool Equals (Client other) {
			return RelationId == other.RelationId;
		}
	}
}
