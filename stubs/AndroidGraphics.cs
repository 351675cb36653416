// Replacement for the Android.Graphics calls of Xamarin.Android (BitmapFactory, Bitmap, Matrix,
// RectF, Rect), which exist only on a phone. This is a stand-in written from the app's calls in
// ImageResizer: it behaves as Android does for those calls and hands the pixel work to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class BitmapFactory
    {
        public class Options
        {
            /// <summary>
            /// When true, DecodeStream only fills OutWidth and OutHeight and returns null.
            /// </summary>
            public bool InJustDecodeBounds { get; set; }

            /// <summary>
            /// Rounded down to a power of two; the bitmap is the image divided by it.
            /// </summary>
            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }

        /// <summary>
        /// Decodes an image, or only reads its size when opts.InJustDecodeBounds is set. A stream
        /// that holds no image leaves OutWidth and OutHeight at 0 and gives null. outPadding is
        /// not filled.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            if (opts != null)
            {
                opts.OutWidth = 0;
                opts.OutHeight = 0;
            }

            if (stream == null)
            {
                return null;
            }

            using (var codec = SKCodec.Create(stream))
            {
                if (codec == null)
                {
                    return null;
                }

                // Android uses the largest power of two that is not above the requested size.
                var sampleSize = 1;
                var requested = opts?.InSampleSize ?? 1;
                while (sampleSize * 2 <= requested)
                {
                    sampleSize *= 2;
                }

                var width = Math.Max(1, codec.Info.Width / sampleSize);
                var height = Math.Max(1, codec.Info.Height / sampleSize);

                if (opts != null)
                {
                    opts.OutWidth = width;
                    opts.OutHeight = height;
                    if (opts.InJustDecodeBounds)
                    {
                        return null;
                    }
                }

                // JPEG can be decoded straight at a reduced size; other formats are decoded whole
                // and then scaled.
                var alphaType = codec.Info.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul;
                var decodeSize = codec.GetScaledDimensions(1f / sampleSize);
                if (decodeSize.Width != width || decodeSize.Height != height)
                {
                    decodeSize = codec.Info.Size;
                }

                var decoded = SKBitmap.Decode(codec, new SKImageInfo(decodeSize.Width, decodeSize.Height, SKImageInfo.PlatformColorType, alphaType));
                if (decoded == null)
                {
                    if (opts != null)
                    {
                        opts.OutWidth = 0;
                        opts.OutHeight = 0;
                    }

                    return null;
                }

                if (decoded.Width != width || decoded.Height != height)
                {
                    var scaled = decoded.Resize(new SKSizeI(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                    decoded.Dispose();
                    decoded = scaled;
                }

                return new Bitmap(decoded);
            }
        }
    }

    public class Bitmap : IDisposable
    {
        SKBitmap _pixels;

        internal Bitmap(SKBitmap pixels)
        {
            _pixels = pixels;
        }

        public enum CompressFormat
        {
            Jpeg
        }

        public int Width => Pixels.Width;

        public int Height => Pixels.Height;

        SKBitmap Pixels
        {
            get
            {
                if (_pixels == null)
                {
                    throw new ObjectDisposedException(nameof(Bitmap));
                }

                return _pixels;
            }
        }

        /// <summary>
        /// A new bitmap of dstWidth x dstHeight; filter chooses smooth (bilinear) over nearest
        /// sampling.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }

            if (dstWidth <= 0 || dstHeight <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }

            var sampling = filter
                ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)
                : new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
            return new Bitmap(src.Pixels.Resize(new SKSizeI(dstWidth, dstHeight), sampling));
        }

        /// <summary>
        /// Writes the bitmap to stream in format; quality runs from 0 to 100.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (quality < 0 || quality > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(quality), "quality must be 0..100");
            }

            return Pixels.Encode(stream, SKEncodedImageFormat.Jpeg, quality);
        }

        public void Dispose()
        {
            _pixels?.Dispose();
            _pixels = null;
        }
    }

    public class Matrix
    {
        // Android's order: scaleX, skewX, transX, skewY, scaleY, transY, persp0, persp1, persp2.
        readonly float[] _values = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

        public enum ScaleToFit
        {
            /// <summary>
            /// One scale for both axes, the smaller of the two, with src centred in dst.
            /// </summary>
            Center
        }

        /// <summary>
        /// Sets the matrix that maps src onto dst. An empty src gives the identity and false.
        /// </summary>
        public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf)
        {
            if (src == null || dst == null)
            {
                throw new ArgumentNullException(src == null ? nameof(src) : nameof(dst));
            }

            float srcWidth = src.Right - src.Left;
            float srcHeight = src.Bottom - src.Top;
            if (srcWidth <= 0 || srcHeight <= 0)
            {
                SetValues(1, 0, 0, 0, 1, 0);
                return false;
            }

            float dstWidth = dst.Right - dst.Left;
            float dstHeight = dst.Bottom - dst.Top;
            float scale = Math.Min(dstWidth / srcWidth, dstHeight / srcHeight);
            float transX = dst.Left - src.Left * scale + (dstWidth - srcWidth * scale) / 2;
            float transY = dst.Top - src.Top * scale + (dstHeight - srcHeight * scale) / 2;

            SetValues(scale, 0, transX, 0, scale, transY);
            return true;
        }

        /// <summary>
        /// Copies the nine values into values, in Android's order.
        /// </summary>
        public void GetValues(float[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            if (values.Length < 9)
            {
                throw new ArgumentException("values must hold 9 floats", nameof(values));
            }

            Array.Copy(_values, values, 9);
        }

        void SetValues(float scaleX, float skewX, float transX, float skewY, float scaleY, float transY)
        {
            _values[0] = scaleX;
            _values[1] = skewX;
            _values[2] = transX;
            _values[3] = skewY;
            _values[4] = scaleY;
            _values[5] = transY;
            _values[6] = 0;
            _values[7] = 0;
            _values[8] = 1;
        }
    }

    public class RectF
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        internal float Left { get; }

        internal float Top { get; }

        internal float Right { get; }

        internal float Bottom { get; }
    }

    /// <summary>
    /// The app only passes null for the padding rectangle, so this type carries nothing.
    /// </summary>
    public class Rect
    {
    }
}
