/*
 * Produces JPEG bytes of an image file scaled so its longer side matches the given target, keeping
 * the aspect ratio. The file is opened twice: once to read only its dimensions, then to decode a
 * subsampled bitmap that a matrix scale brings to the target size.
 */
using System.IO;
using Android.Graphics;

namespace GaltaRo.Shared
{

  public static class ImageResizer
  {
    public static byte[] ResizeImage(string filePath, float width, float height)
    {
      return ResizeImageAndroid(filePath, width, height);
    }

    public static byte[] ResizeImageAndroid(string fileName, float width, float height)
    {
      int actualWidth = 0;
      int actualHeight = 0;

      FileStream stream = File.OpenRead(fileName);

      BitmapFactory.Options options = new BitmapFactory.Options();
      // Only the header dimensions are read and no pixels are decoded, so the stream must be
      // reopened before decoding.
      options.InJustDecodeBounds = true;
      BitmapFactory.DecodeStream(stream, null, options);
      stream.Close();
      stream.Dispose();
      actualWidth = options.OutWidth;
      actualHeight = options.OutHeight;

      if (actualHeight == 0 || actualWidth == 0)
      {
        return null;
      }

      float newHeight = 0;
      float newWidth = 0;
      float scale = 0;

      // The longer side is fitted to its target: 4000x3000 with width 800 gives scale 5 and height
      // 600.
      if (actualHeight > actualWidth)
      {
        newHeight = height;
        scale = actualHeight / height;
        newWidth = actualWidth / scale;
      }
      else
      {
        newWidth = width;
        scale = actualWidth / width;
        newHeight = actualHeight / scale;
      }

      stream = File.OpenRead(fileName);
      options = new BitmapFactory.Options();
      // Subsampling by the truncated scale reduces decode memory; the matrix below finishes the
      // resize.
      options.InSampleSize = (int)scale;
      Bitmap oldImage = BitmapFactory.DecodeStream(stream, null, options);

      if (oldImage == null)
      {
        stream.Dispose();
        return null;
      }

      Matrix m = new Matrix();
      RectF src = new RectF(0, 0, oldImage.Width, oldImage.Height);
      RectF dst = new RectF(0, 0, newWidth, newHeight);
      m.SetRectToRect(src, dst, Matrix.ScaleToFit.Center);
      float[] values = new float[9];
      // Entries 0 and 4 are the x and y scale factors of the centred fit.
      m.GetValues(values);
      stream.Close();
      stream.Dispose();

      Bitmap scaledBitmap = Bitmap.CreateScaledBitmap(oldImage, (int)(oldImage.Width * values[0]), (int)(oldImage.Height * values[4]), true);

      using (MemoryStream msOutput = new MemoryStream())
      {
        scaledBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, msOutput);
        scaledBitmap.Dispose();
        oldImage.Dispose();
        System.GC.Collect();
        return msOutput.ToArray();
      }
    }
  }
}
