/*
 * Takes a photo with the device camera, or picks one from the library, through the CrossMedia
 * plugin. It then copies the file into Keys.BasePath under a chosen or generated name and returns
 * that path. Both methods throw NoCameraException when the plugin reports the needed capability as
 * missing. They return null when no media file comes back.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

namespace GaltaRo.Shared
{
    public class CameraService
    {
        private CameraService()
        {
        }

        /// <summary>
        /// The prefix becomes the whole file name. With a null prefix the name is a new Guid
        /// string, so calls do not collide. A repeated prefix overwrites the earlier copy, because
        /// File.Copy is called with overwrite set to true.
        /// </summary>
        public static async Task<string> TakePhoto(string prefix = null)
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                throw new NoCameraException();
            }

            var name = prefix ?? Guid.NewGuid().ToString();
            var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "galtaro",
                    Name = $"{name}.jpg",
                    SaveToAlbum = true
                });

            if (mediaFile == null)
            {
                return null;
            }

            var destinationFile = Path.Combine(Keys.BasePath, $"{name}.jpg");
            File.Copy(mediaFile.Path, destinationFile, true);
            // The plugin's file is deleted once it has been copied, so the returned path is the
            // only copy this method keeps.
            File.Delete(mediaFile.Path);

            mediaFile.Dispose();

            return destinationFile;
        }

        public static async Task<string> GetPhotoFromLibrary(string prefix = null)
        {
            // The plugin is initialized before its capability flag is read.
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                throw new NoCameraException();
            }

            var name = prefix ?? Guid.NewGuid().ToString();
            var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions());

            if (mediaFile == null)
            {
                return null;
            }

            var destinationFile = Path.Combine(Keys.BasePath, $"{name}.jpg");
            // Unlike TakePhoto, this method only copies the picked source file and does not delete
            // it.
            File.Copy(mediaFile.Path, destinationFile, true);
            mediaFile.Dispose();

            return destinationFile;
        }
    }

    public class NoCameraException : Exception
    {
        public NoCameraException() : base()
        {
        }
    }
}
