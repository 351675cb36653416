/*
 * Holds one team's event photo: ids, upload flags, stored file paths and a location, each set
 * through SetPropertyChanged. Three image properties resolve the full, thumbnail and tile paths
 * against Keys.BasePath. They fall back to photo_placeholder when a path is null, the file is
 * missing or the lookup throws. An image that is found is cached in its property's field, and
 * these image properties are left out of JSON. Equality, hashing and ordering all go by PhotoId,
 * with 0 handled specially.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.IO;

namespace GaltaRo.Shared
{
  public class TeamPhoto : Entity, IComparable
  {
    #region Properties.
    private int _activityid;
    public int ActivityId
    {
      get { return _activityid; }
      set { SetPropertyChanged(ref _activityid, value); }
    }

    private string _teamName;
    public string TeamName
    {
      get { return _teamName; }
      set { SetPropertyChanged(ref _teamName, value); }
    }

    private int _photoId;
    public int PhotoId
    {
      get { return _photoId; }
      set { SetPropertyChanged(ref _photoId, value); }
    }

    private int _teamId;
    public int TeamId
    {
      get { return _teamId; }
      set { SetPropertyChanged(ref _teamId, value); }
    }

    private bool _hiresSendedToServer;
    public bool HiResSendedToServer
    {
      get { return _hiresSendedToServer; }
      set { SetPropertyChanged(ref _hiresSendedToServer, value); }
    }

    private bool _lowResSendedToServer;
    public bool LoResSendedToServer
    {
      get { return _lowResSendedToServer; }
      set { SetPropertyChanged(ref _lowResSendedToServer, value); }
    }

    private string _filePath;
    public string FilePath
    {
      get { return _filePath; }
      set
      {
        SetPropertyChanged(ref _filePath, value);
      }
    }

    private string _thumbnailPath;
    public string ThumbnailPath
    {
      get
      {
        // Only the file name is returned, and any directory the setter stored is dropped:
        // "a/b/t.jpg" reads back as "t.jpg", and null stays null.
        return Path.GetFileName(_thumbnailPath);
      }
      set
      {
        SetPropertyChanged(ref _thumbnailPath, value);
      }
    }

    private string _tilePath;
    /// <summary>
    /// Like ThumbnailPath, this returns only the file name of the stored tile path.
    /// </summary>
    public string TitlePath
    {
      get
      {
        return Path.GetFileName(_tilePath);
      }
      set
      {
        SetPropertyChanged(ref _tilePath, value);
      }
    }

    private ImageSource _eventImage;
    [JsonIgnore]
    public ImageSource EventImage
    {
      get
      {
        // _filePath is combined as stored, unlike the thumbnail and tile paths, so a rooted path
        // replaces Keys.BasePath.
        if (_filePath != null)
        {
          try
          {
            var fileName = Path.Combine(Keys.BasePath, _filePath);

            if (File.Exists(fileName))
            {
              // The setter of FilePath does not clear this cache, so once set, the cached source
              // is still returned after the path changes.
              if (_eventImage == null)
              {
                _eventImage = ImageSource.FromFile(fileName);
              }
              return _eventImage;
            }
            else
            {
              // Placeholder sources are never cached, so a file that appears later is picked up on
              // the next read.
              return ImageSource.FromFile("photo_placeholder");
            }
          }
          catch (Exception)
          {
            return ImageSource.FromFile("photo_placeholder");
          }

        }
        else
        {
          return ImageSource.FromFile("photo_placeholder");
        }
      }
    }

    private ImageSource _eventImageThummbnail;
    [JsonIgnore]
    public ImageSource EventImageThumbnail
    {
      get
      {
        if (ThumbnailPath != null)
        {
          try
          {
            var fileName = Path.Combine(Keys.BasePath, ThumbnailPath);

            if (File.Exists(fileName))
            {
              if (_eventImageThummbnail == null)
              {
                _eventImageThummbnail = ImageSource.FromFile(fileName);
              }
              return _eventImageThummbnail;
            }
            else
            {
              return ImageSource.FromFile("photo_placeholder");
            }
          }
          catch (Exception)
          {
            return ImageSource.FromFile("photo_placeholder");
          }

        }
        else
        {
          return ImageSource.FromFile("photo_placeholder");
        }
      }
    }

    private ImageSource _eventImageTile;
    [JsonIgnore]
    public ImageSource EventImageTile
    {
      get
      {
        if (_tilePath != null)
        {
          try
          {
            var fileName = Path.Combine(Keys.BasePath, TitlePath);

            if (File.Exists(fileName))
            {
              if (_eventImageTile == null)
              {
                _eventImageTile = ImageSource.FromFile(fileName);
              }
              return _eventImageTile;
            }
            else
            {
              return ImageSource.FromFile("photo_placeholder");
            }
          }
          catch (Exception)
          {
            return ImageSource.FromFile("photo_placeholder");
          }

        }
        else
        {
          return ImageSource.FromFile("photo_placeholder");
        }
      }
    }

    [JsonIgnore]
    public bool IsAvailable
    {
      get
      {
        // True when a full or thumbnail path is set, even if neither file exists on disk.
        return _filePath != null || _thumbnailPath != null;
      }

    }

    /// <summary>
    /// Starts at Location.DefaultLocation instead of null.
    /// </summary>
    private Location _location = Location.DefaultLocation;
    public Location Location
    {
      get { return _location; }
      set { SetPropertyChanged(ref _location, value); }
    }
    #endregion
    #region Constructors.
    public TeamPhoto()
    {

    }
    #endregion
    #region Overrides.
    public override int GetHashCode()
    {
      // Every photo with PhotoId 0 hashes alike, which stays consistent with Equals because such
      // photos compare by reference.
      return PhotoId.GetHashCode();
    }

    /// <summary>
    /// A photo with PhotoId 0 equals only itself; otherwise equality is by PhotoId alone, which
    /// matches GetHashCode.
    /// </summary>
    public override bool Equals(object obj)
    {
      var item = obj as TeamPhoto;

      if (item == null)
      {
        return false;
      }

      if (PhotoId == 0 || item.PhotoId == 0)
      {
        return ReferenceEquals(this, item);
      }

      if (PhotoId == item.PhotoId)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
    #endregion
    #region Public methods.
    /// <summary>
    /// Orders by PhotoId, so photos not yet on the service (PhotoId 0) come first.
    /// </summary>
    public int CompareTo(Object obj)
    {
      var item = obj as TeamPhoto;

      if (item == null)
      {
        // A null or non-TeamPhoto argument sorts after this photo.
        return -1;
      }

      // Ids 0 and 7 give -1. Two photos with PhotoId 0 give 0 here, although Equals treats them as
      // different.
      if (PhotoId == 0 || item.PhotoId == 0)
      {
        return PhotoId.CompareTo(item.PhotoId);
      }

      if (PhotoId == item.PhotoId)
      {
        return 0;
      }
      else
      {
        return PhotoId.CompareTo(item.PhotoId);
      }
    }
    #endregion
  }
}
