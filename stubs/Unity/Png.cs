// Stand-in for the Unity engine (UnityEngine): textures, sprites, the screen capture and PNG
// encoding and decoding (ImageConversion), written here on System.IO.Compression's deflate.
// With no renderer, the captured screen is plain black.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            _pixels = new Color32[w * h];
        }

        public Color32[] GetPixels32()
        {
            return (Color32[]) _pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, _pixels, _pixels.Length);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are ignored, so this sprite keeps only its texture, while a Unity
        /// sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture()
        {
            var tex = new Texture2D(Screen.width, Screen.height);
            var black = new Color32[Screen.width * Screen.height];
            for (var i = 0; i < black.Length; i++)
            {
                black[i] = new Color32(0, 0, 0, 255);
            }
            tex.SetPixels32(black);
            return tex;
        }
    }

    /// <summary>PNG of 8-bit RGB or RGBA, one IDAT; decoding takes any filter of such files.</summary>
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] _crcTable;

        /// <summary>
        /// rowBytes is ignored and rows are always read width times channels apart, whereas Unity
        /// reads them rowBytes apart when it is nonzero. Any format other than R8G8B8A8_UNorm is
        /// taken as 8-bit RGB here, where Unity honors the format it is given.
        /// </summary>
        public static byte[] EncodeArrayToPNG(byte[] array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0)
        {
            var channels = format == GraphicsFormat.R8G8B8A8_UNorm ? 4 : 3;
            var stride = (int) width * channels;
            var raw = new MemoryStream();
            using (var deflate = new DeflateStream(raw, CompressionLevel.Fastest, true))
            {
                for (var y = 0; y < height; y++)
                {
                    deflate.WriteByte(0);
                    deflate.Write(array, y * stride, stride);
                }
            }
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x01);
            raw.Position = 0;
            raw.CopyTo(zlib);
            WriteBig(zlib, Adler32(array, stride, (int) height));

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            var header = new MemoryStream();
            WriteBig(header, width);
            WriteBig(header, height);
            header.Write(new byte[] { 8, (byte) (channels == 4 ? 6 : 2), 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", zlib.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Only 8-bit RGB and RGBA PNG files decode here. Anything else, including JPEG and
        /// grayscale, palette or 16-bit PNG, returns false, whereas Unity's LoadImage decodes all
        /// of these.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            try
            {
                int width = 0, height = 0, channels = 0;
                var idat = new MemoryStream();
                for (var at = Signature.Length; at + 8 <= data.Length;)
                {
                    var length = (int) ReadBig(data, at);
                    var type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
                    if (type == "IHDR")
                    {
                        width = (int) ReadBig(data, at + 8);
                        height = (int) ReadBig(data, at + 12);
                        channels = data[at + 16] != 8 ? 0 : data[at + 17] == 6 ? 4 : data[at + 17] == 2 ? 3 : 0;
                    }
                    else if (type == "IDAT")
                    {
                        idat.Write(data, at + 8, length);
                    }
                    at += length + 12;
                }
                if (channels == 0)
                {
                    return false;
                }
                idat.Position = 2;
                var rows = new MemoryStream();
                using (var inflate = new DeflateStream(idat, CompressionMode.Decompress))
                {
                    inflate.CopyTo(rows);
                }
                var pixels = Unfilter(rows.ToArray(), width, height, channels);
                var colors = new Color32[width * height];
                for (var i = 0; i < colors.Length; i++)
                {
                    var p = i * channels;
                    colors[i] = new Color32(pixels[p], pixels[p + 1], pixels[p + 2], channels == 4 ? pixels[p + 3] : (byte) 255);
                }
                tex.Resize(width, height);
                tex.SetPixels32(colors);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static byte[] Unfilter(byte[] rows, int width, int height, int bpp)
        {
            var stride = width * bpp;
            var output = new byte[stride * height];
            for (var y = 0; y < height; y++)
            {
                var filter = rows[y * (stride + 1)];
                for (var x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? output[y * stride + x - bpp] : 0;
                    int b = y > 0 ? output[(y - 1) * stride + x] : 0;
                    int c = x >= bpp && y > 0 ? output[(y - 1) * stride + x - bpp] : 0;
                    int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                    var predicted = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2
                        : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    output[y * stride + x] = (byte) (rows[y * (stride + 1) + 1 + x] + predicted);
                }
            }
            return output;
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var body = new List<byte>(System.Text.Encoding.ASCII.GetBytes(type));
            body.AddRange(data);
            WriteBig(png, (uint) data.Length);
            png.Write(body.ToArray(), 0, body.Count);
            WriteBig(png, Crc(body));
        }

        private static uint Crc(List<byte> bytes)
        {
            if (_crcTable == null)
            {
                _crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    var c = n;
                    for (var k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    _crcTable[n] = c;
                }
            }
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }

        /// <summary>Adler-32 of the filtered rows: a zero filter byte, then each row.</summary>
        private static uint Adler32(byte[] array, int stride, int height)
        {
            uint a = 1, b = 0;
            for (var y = 0; y < height; y++)
            {
                b = (b + a) % 65521;
                for (var x = 0; x < stride; x++)
                {
                    a = (a + array[y * stride + x]) % 65521;
                    b = (b + a) % 65521;
                }
            }
            return (b << 16) | a;
        }

        private static void WriteBig(Stream s, uint value)
        {
            s.Write(new[] { (byte) (value >> 24), (byte) (value >> 16), (byte) (value >> 8), (byte) value }, 0, 4);
        }

        private static uint ReadBig(byte[] data, int at)
        {
            return (uint) (data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3]);
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        R8G8B8_UNorm,
        R8G8B8A8_UNorm
    }
}
