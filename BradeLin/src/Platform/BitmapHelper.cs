/*
 * Loads an image from a file path or a content Uri, shrinking it while decoding, turning it
 * upright, scaling it to a requested size and density, and optionally encoding it as a Base64
 * JPEG. Each load decodes twice through the shared options. The first pass fills only OutWidth and
 * OutHeight, and SetupLoadOptions turns those into a power-of-two sample size for the second
 * decode. ResizeBitmap then rotates, matches the request's orientation, scales and caps density,
 * disposing each bitmap it replaces. The GetJpegBase64 overloads run this path and dispose the
 * result after compressing it.
 */
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Java.IO;
using System;
using System.IO;
using WelviRex;
using Uri = Android.Net.Uri;

namespace BradeLin.Platform
{
    public static class BitmapHelper
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Shared across calls; each load's first decode only fills OutWidth and OutHeight, which
        /// SetupLoadOptions then reads. Not safe for concurrent use.
        /// </summary>
        private static readonly BitmapFactory.Options _options = new BitmapFactory.Options { InJustDecodeBounds = true };

        #endregion Readonly & Static Fields

        #region Methods

        /// <summary>
        /// Decodes the bounds first, as the Uri overload does.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(string fileName, int reqWidth, int reqHeight, int reqDensity)
        {
            // This must be set back to true because the previous call's SetupLoadOptions left it
            // false, and a full decode here would waste memory.
            _options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(fileName, _options);

            // Rotation is read separately from EXIF, because decoding ignores orientation.
            int rotationDegree = GetRotationToPortraitDegree(fileName);
            SetupLoadOptions(_options, reqWidth, reqHeight);

            // ResizeBitmap disposes the decoded bitmap, unless it hands it back.
            Bitmap bitmap = BitmapFactory.DecodeFile(fileName, _options);
            return ResizeBitmap(bitmap, reqWidth, reqHeight, reqDensity, rotationDegree);
        }

        public static Bitmap LoadAndResizeBitmap(Context context, Uri uri, int reqWidth, int reqHeight, int reqDensity)
        {
            ContentResolver resolver = context.ContentResolver;
            // First pass reads only image bounds.
            _options.InJustDecodeBounds = true;
            // The first decode consumes the stream, so the Uri is opened again below for the pixel
            // pass.
            using (System.IO.Stream uriStream = resolver.OpenInputStream(uri))
                BitmapFactory.DecodeStream(uriStream, null, _options);

            int rotationDegree = GetRotationToPortraitDegree(context, uri);
            SetupLoadOptions(_options, reqWidth, reqHeight);

            using (System.IO.Stream uriStream = resolver.OpenInputStream(uri))
            {
                Bitmap bitmap = BitmapFactory.DecodeStream(uriStream, null, _options);
                return ResizeBitmap(bitmap, reqWidth, reqHeight, reqDensity, rotationDegree);
            }
        }

        private static void SetupLoadOptions(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // OutWidth and OutHeight from the bounds pass stay set and are read below. Turning
            // this off makes the next decode return pixels.
            options.InJustDecodeBounds = false;
            // This reset is needed because the shared options still hold the last call's sample
            // size.
            options.InSampleSize = 1;

            // Swaps the requested sides when the image and the request disagree on landscape
            // versus portrait. For example, a 1000x500 request against a 600x1200 image becomes
            // 500x1000.
            if ((reqWidth > reqHeight && options.OutWidth < options.OutHeight) ||
                (reqWidth < reqHeight && options.OutWidth > options.OutHeight))
            {
                int ti = reqWidth;
                reqWidth = reqHeight;
                reqHeight = ti;
            }

            // Images no larger than the request on either side keep a sample size of 1.
            if (options.OutHeight > reqHeight || options.OutWidth > reqWidth)
            {
                int inSampleSize = 1;
                // Doubles the sample size while both halved sides, divided by it, still exceed the
                // request. For a 4000x3000 image and a 1000x750 request, halves are 2000 and 1500.
                // Size 1 passes, then size 2 fails on 750 > 750, so it stays 2 and decodes about
                // 2000x1500, no smaller than requested.
                for (int halfHeight = options.OutHeight / 2, halfWidth = options.OutWidth / 2; (halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth; inSampleSize *= 2) {/*do nothing*/}
                options.InSampleSize = inSampleSize;
            }
        }

        public static int GetRotationToPortraitDegree(string fileName)
        {
            using (ExifInterface exif = new ExifInterface(fileName))
                return GetRotationToPortraitDegree(exif);
        }

        public static int GetRotationToPortraitDegree(Context context, Uri uri)
        {
            // Content Uris take their rotation from the provider's orientation column, and a null
            // cursor or a row count other than one gives 0. Any other scheme treats the path as a
            // file and reads its EXIF.
            if (uri.Scheme == "content")
            {
                ContentResolver resolver = context.ContentResolver;
                ICursor cursor = resolver.Query(uri, new[] { "orientation" }, null, null, null);
                if (cursor == null || cursor.Count != 1)
                    return 0;

                cursor.MoveToFirst();
                int rotationDegree = cursor.GetInt(0);
                cursor.Close();
                return rotationDegree;
            }
            else
                return GetRotationToPortraitDegree(uri.Path);
        }

        public static int GetRotationToPortraitDegree(ExifInterface exif)
        {
            // EXIF orientation codes 6, 8 and 3 map to clockwise turns of 90, 270 and 180. A
            // missing tag or any other code gives 0.
            switch (exif.GetAttribute(ExifInterface.TagOrientation))
            {
                case "6":
                    return 90;

                case "8":
                    return 270;

                case "3":
                    return 180;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Takes ownership of the given bitmap and disposes it; the caller gets a new bitmap, or the
        /// given one where it already has the size. A zero or negative size keeps the source size.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap bitmap, int reqWidth, int reqHeight, int reqDensity, int rotationDegree = 0)
        {
            if (bitmap == null)
                return null;

            if (reqWidth <= 0 || reqHeight <= 0)
            {
                reqWidth = bitmap.Width;
                reqHeight = bitmap.Height;
            }

            // Rotating first lets the orientation check below see the upright size, so a 4000x3000
            // image turned 90 degrees is compared as 3000x4000.
            if (rotationDegree != 0)
            {
                Bitmap bitmapTemp = RotateBitmap(bitmap, rotationDegree);
                bitmap.Dispose();
                bitmap = bitmapTemp;
            }

            // After any swap the bitmap is stretched to exactly the requested size. Aspect ratio
            // holds only when the request's ratio matches the image.
            if ((reqWidth > reqHeight && bitmap.Width < bitmap.Height) ||
                (reqWidth < reqHeight && bitmap.Width > bitmap.Height))
            {
                int ti = reqWidth;
                reqWidth = reqHeight;
                reqHeight = ti;
            }

            // Android hands back the source itself when the size is already the one asked for.
            Bitmap bitmapScaled = Bitmap.CreateScaledBitmap(bitmap, reqWidth, reqHeight, true);
            if (bitmapScaled != bitmap)
                bitmap.Dispose();

            // Density is only lowered, never raised, toward the requested value.
            if (bitmapScaled.Density > reqDensity)
                bitmapScaled.Density = reqDensity;

            return bitmapScaled;
        }

        public static Bitmap RotateBitmap(Bitmap bitmap, float degrees)
        {
            if (bitmap == null)
                return null;

            Matrix matrix = new Matrix();
            matrix.PostRotate(degrees);
            // Builds a new bitmap from the whole source through the rotation matrix with
            // filtering; the source is disposed afterwards.
            Bitmap bitmapRotated = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
            bitmap.Dispose();
            return bitmapRotated;
        }

        public static string GetJpegBase64(string fileName, PhotoParams photoParams)
        {
            // The using block disposes the loaded bitmap after encoding, and a failed load yields
            // null.
            using (Bitmap bitmap = LoadAndResizeBitmap(fileName, photoParams.Width, photoParams.Height, photoParams.DensityDpi))
                return bitmap == null ? null : GetJpegBase64(bitmap, photoParams);
        }

        public static string GetJpegBase64(Context context, Uri uri, PhotoParams photoParams)
        {
            using (Bitmap bitmap = LoadAndResizeBitmap(context, uri, photoParams.Width, photoParams.Height, photoParams.DensityDpi))
                return bitmap == null ? null : GetJpegBase64(bitmap, photoParams);
        }

        public static string GetJpegBase64(Bitmap bitmap, PhotoParams photoParams)
        {
            if (bitmap == null)
                return null;

            using (MemoryStream stream = new MemoryStream())
            {
                // Returns null when compression fails or writes no bytes; Quality goes straight to
                // Compress.
                if (bitmap.Compress(Bitmap.CompressFormat.Jpeg, photoParams.Quality, stream) && stream.Length > 0)
                    return Convert.ToBase64String(stream.ToArray());
            }

            return null;
        }

        #endregion Methods
    }
}
