// Stands in for the Android framework (Android.Graphics: Bitmap, BitmapFactory): own code written from the app's callers.
using System;
using System.IO;
using System.IO.Compression;
using Android.Content.Res;

namespace Android.Graphics
{
    /// <summary>An image: its size, its encoded bytes (passed on unchanged by Compress) and, for PNG, its pixels.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly byte[] _encoded;
        private readonly bool _sourceSize;
        private int[] _pixels;

        /// <summary>sourceSize: the bitmap has the size and orientation of the encoded image, so its pixels are those of the image.</summary>
        internal Bitmap(int width, int height, byte[] encoded, bool sourceSize)
        {
            Width = width;
            Height = height;
            _encoded = encoded;
            _sourceSize = sourceSize;
        }

        public int Width { get; }
        public int Height { get; }
        public int Density { get; set; } = 160;

        public int GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height) throw new ArgumentException("pixel outside the bitmap");
            if (_pixels == null && _sourceSize) _pixels = BitmapFactory.PngPixels(_encoded, Width, Height);
            // Pixels are known only for a PNG kept at its source size, so a JPEG, another kind of
            // PNG, or a scaled, cropped or rotated copy gives 0 here, whereas Android returns the
            // real pixel.
            return _pixels == null ? 0 : _pixels[y * Width + x];
        }

        /// <summary>No encoder: the source's encoded bytes are written as they are.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Format and quality are ignored, but Android encodes the current pixels: here a
            // scaled or rotated bitmap still writes the source image's bytes, in the source's own
            // format, whatever format was asked for.
            if (_encoded == null || _encoded.Length == 0) return false;
            stream.Write(_encoded, 0, _encoded.Length);
            return true;
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // The matrix counts only through its rotation, so 90 or 270 swaps the sides and any
            // other angle keeps them, and filter is ignored; Android transforms the pixels and
            // sizes the result to the rotated bounds.
            var turned = m != null && (m.StandInRotation == 90 || m.StandInRotation == 270);
            var whole = x == 0 && y == 0 && width == source.Width && height == source.Height;
            return new Bitmap(turned ? height : width, turned ? width : height, source._encoded, source._sourceSize && whole && (m == null || m.StandInRotation == 0)) { Density = source.Density };
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var same = dstWidth == src.Width && dstHeight == src.Height;
            return new Bitmap(dstWidth, dstHeight, src._encoded, src._sourceSize && same) { Density = src.Density };
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat()
            {
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    /// <summary>Reads sizes from PNG and JPEG headers (and PNG pixels); anything else does not decode (null).</summary>
    public static class BitmapFactory
    {
        public sealed class Options : Java.Lang.Object
        {
            public Options()
            {
            }

            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeStream(Stream @is, Rect outPadding, Options opts)
        {
            if (@is == null) return null;
            var memory = new MemoryStream();
            @is.CopyTo(memory);
            return Decode(memory.ToArray(), opts);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Decode(bytes, null);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (pathName == null || !File.Exists(pathName)) return null;
            return Decode(File.ReadAllBytes(pathName), opts);
        }

        public static Bitmap DecodeResource(Resources res, int id)
        {
            try
            {
                var path = Resources.FindFile(id);
                // Android scales a resource bitmap to the screen density, but here the file is
                // decoded at its own size.
                return path == null ? null : DecodeFile(path, null);
            }
            catch (Resources.NotFoundException)
            {
                return null;
            }
        }

        private static Bitmap Decode(byte[] bytes, Options opts)
        {
            int width, height;
            if (IsPng(bytes))
            {
                width = BigEndian(bytes, 16);
                height = BigEndian(bytes, 20);
            }
            else if (!JpegSize(bytes, out width, out height))
            {
                // Only PNG and JPEG headers are read here, so GIF, WebP or BMP data that Android
                // would decode gives null.
                if (opts != null) opts.OutWidth = opts.OutHeight = -1;
                return null;
            }
            var sourceSize = true;
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                if (opts.InJustDecodeBounds) return null;
                var sample = 1;
                while (sample * 2 <= Math.Max(1, opts.InSampleSize)) sample *= 2;
                if (sample > 1)
                {
                    width = Math.Max(1, width / sample);
                    height = Math.Max(1, height / sample);
                    sourceSize = false;
                    opts.OutWidth = width;
                    opts.OutHeight = height;
                }
            }
            return new Bitmap(width, height, bytes, sourceSize);
        }

        private static bool IsPng(byte[] b)
        {
            return b.Length > 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G';
        }

        private static int BigEndian(byte[] b, int at)
        {
            return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
        }

        private static bool JpegSize(byte[] b, out int width, out int height)
        {
            width = height = 0;
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return false;
            var i = 2;
            while (i + 9 < b.Length)
            {
                if (b[i] != 0xFF) { i++; continue; }
                var marker = b[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                var length = b[i + 2] << 8 | b[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = b[i + 5] << 8 | b[i + 6];
                    width = b[i + 7] << 8 | b[i + 8];
                    return width > 0 && height > 0;
                }
                i += 2 + length;
            }
            return false;
        }

        /// <summary>Pixels of a non-interlaced 8-bit PNG (grey, grey+alpha, RGB, RGBA); null for other kinds.</summary>
        internal static int[] PngPixels(byte[] b, int width, int height)
        {
            if (!IsPng(b)) return null;
            int depth = b[24], type = b[25], interlace = b[28];
            var channels = type switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
            if (depth != 8 || channels == 0 || interlace != 0) return null;
            var idat = new MemoryStream();
            for (var i = 8; i + 8 <= b.Length;)
            {
                var length = BigEndian(b, i);
                var chunk = System.Text.Encoding.ASCII.GetString(b, i + 4, 4);
                if (chunk == "IDAT") idat.Write(b, i + 8, length);
                if (chunk == "IEND") break;
                i += 12 + length;
            }
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            var data = raw.ToArray();
            var stride = width * channels;
            var previous = new byte[stride];
            var line = new byte[stride];
            var pixels = new int[width * height];
            for (var y = 0; y < height; y++)
            {
                var at = y * (stride + 1);
                if (at + stride >= data.Length) return null;
                var filter = data[at];
                for (var x = 0; x < stride; x++)
                {
                    int a = x >= channels ? line[x - channels] : 0, up = previous[x], c = x >= channels ? previous[x - channels] : 0;
                    int v = data[at + 1 + x];
                    v += filter switch
                    {
                        1 => a,
                        2 => up,
                        3 => (a + up) / 2,
                        4 => Paeth(a, up, c),
                        _ => 0,
                    };
                    line[x] = (byte)v;
                }
                for (var x = 0; x < width; x++)
                {
                    var p = x * channels;
                    int r, g, bl, al = 255;
                    if (channels <= 2) { r = g = bl = line[p]; if (channels == 2) al = line[p + 1]; }
                    else { r = line[p]; g = line[p + 1]; bl = line[p + 2]; if (channels == 4) al = line[p + 3]; }
                    pixels[y * width + x] = al << 24 | r << 16 | g << 8 | bl;
                }
                (previous, line) = (line, previous);
            }
            return pixels;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
