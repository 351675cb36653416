// Replacement for the Plugin.Media plug-in (CrossMedia), which no registry here serves. This is a
// stand-in written from the app's calls: the "camera" draws a plain new JPEG with SkiaSharp, and the
// "photo library" is the folder named by the setting GALTARO_PHOTO_LIBRARY.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<MediaImplementation> _current =
            new Lazy<MediaImplementation>(() => new MediaImplementation());

        /// <summary>
        /// The one shared instance; GALTARO_PHOTO_LIBRARY is read when it is first used.
        /// </summary>
        public static MediaImplementation Current => _current.Value;
    }

    public class MediaImplementation
    {
        static int _shots;

        public MediaImplementation()
        {
            PhotoLibraryFolder = Environment.GetEnvironmentVariable("GALTARO_PHOTO_LIBRARY");
        }

        /// <summary>
        /// True unless a test takes the camera away.
        /// </summary>
        public bool IsCameraAvailable { get; set; } = true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// The folder that plays the phone's photo library; null or empty means there is none.
        /// </summary>
        public string PhotoLibraryFolder { get; set; }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Writes a 1600x1200 JPEG to Personal/options.Directory/options.Name, as the phone keeps
        /// camera shots under the app's personal folder. Each shot has its own colour.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (!IsCameraAvailable)
            {
                throw new NotSupportedException("No camera available.");
            }

            // On Linux the personal folder is $HOME/Documents, which a phone always has; it is created
            // when missing so the shot never lands in the working directory.
            var personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            var directory = Path.Combine(personal, options.Directory ?? string.Empty);
            Directory.CreateDirectory(directory);
            var name = options.Name ?? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg";
            var path = Path.Combine(directory, name);

            var shot = Interlocked.Increment(ref _shots);
            using (var bitmap = new SKBitmap(1600, 1200))
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColor.FromHsv((shot * 47) % 360, 30, 95), IsAntialias = true })
            {
                canvas.Clear(SKColor.FromHsv((shot * 47) % 360, 60, 70));
                canvas.DrawCircle(800, 600, 400, paint);

                using (var file = File.Create(path))
                {
                    bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
                }
            }

            return Task.FromResult(new MediaFile(path));
        }

        /// <summary>
        /// Returns the newest .jpg, .jpeg or .png in the photo library folder, or null (the user
        /// cancelled) when there is no such folder or picture.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var folder = PhotoLibraryFolder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return Task.FromResult<MediaFile>(null);
            }

            var newest = new DirectoryInfo(folder)
                .EnumerateFiles()
                .Where(f => f.Extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
                    || f.Extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)
                    || f.Extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();

            if (newest == null)
            {
                return Task.FromResult<MediaFile>(null);
            }

            return Task.FromResult(new MediaFile(newest.FullName));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Accepted as the app sets it; the stand-in does not copy shots into the photo library.
        /// </summary>
        public bool SaveToAlbum { get; set; }
    }

    public class PickMediaOptions
    {
    }

    /// <summary>
    /// A photo on disk. It holds no open handle, so Dispose leaves the file as it is.
    /// </summary>
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Dispose()
        {
        }
    }
}
