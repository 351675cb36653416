/*
 * Exercises two device pieces without starting the app: ImageResizer.ResizeImage on a real JPEG
 * and on a text file, and the Android renderer of PinEntry turning key events into KeyPress. The
 * resize test writes its files to a fresh temporary folder that is removed in finally. The key
 * test counts KeyPress events after each dispatched KeyEvent.
 */
using System;
using System.IO;
using Android.Views;
using GaltaRo.iOS;
using GaltaRo.Shared;
using SkiaSharp;
using Xunit;

namespace GaltaRo.Tests
{
    /// <summary>
    /// The device stand-ins under the app's own code: ImageResizer on Android.Graphics, and the
    /// PIN field's Android renderer.
    /// </summary>
    public class DeviceStandInTests
    {
        [Fact]
        public void ResizeImageTurnsA4000x3000JpegInto800x600AndRefusesAFileThatIsNoImage()
        {
            // A new GUID names the folder, so separate runs do not share one.
            var folder = Path.Combine(Path.GetTempPath(), "galtaro-resize-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var photo = Path.Combine(folder, "photo.jpg");
                using (var bitmap = new SKBitmap(4000, 3000))
                using (var file = File.Create(photo))
                {
                    bitmap.Erase(SKColors.SteelBlue);
                    bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
                }
                var text = Path.Combine(folder, "note.txt");
                File.WriteAllText(text, "not an image");

                // Fitting 4000 x 3000 into 800 x 800 keeps the 4:3 ratio. The longer side becomes
                // 800 and the other becomes 3000 * 800 / 4000 = 600.
                var bytes = ImageResizer.ResizeImage(photo, 800, 800);

                using (var codec = SKCodec.Create(new MemoryStream(bytes)))
                {
                    Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
                    Assert.Equal(800, codec.Info.Width);
                    Assert.Equal(600, codec.Info.Height);
                }
                // A file that is not an image gives null rather than an exception.
                Assert.Null(ImageResizer.ResizeImage(text, 800, 800));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DeleteKeyDownOnThePinRendererRaisesKeyPressButALetterDoesNot()
        {
            var pin = new PinEntry();
            var presses = 0;
            pin.KeyPress += (sender, e) => presses++;
            var renderer = new PinEntryRenderer();
            renderer.SetElement(pin);

            // Only a key-down of Del raises KeyPress. A key-down of A and a key-up of Del leave
            // the count at 1.
            renderer.Control.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Del));
            Assert.Equal(1, presses);

            renderer.Control.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.A));
            renderer.Control.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Del));
            Assert.Equal(1, presses);
        }
    }
}
