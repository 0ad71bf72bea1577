// Stand-in for the Unity engine (UnityEngine): Texture2D.ReadPixels (nothing is rendered, so the screen and the render
// targets it reads are blank: the block read is cleared) and ImageConversion.EncodeToPNG (a real PNG of the texture's
// kept pixels, RGB for RGB24 and RGBA otherwise, compressed with System.IO.Compression).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public sealed partial class Texture2D
    {
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        /// <summary>
        /// The recalculateMipMaps argument is ignored here, while Unity, when it is true, rebuilds
        /// the texture's mipmaps from the pixels it has read.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            for (int y = destY; y < destY + h; y++)
                for (int x = destX; x < destX + w; x++) SetPixel(x, y, Color.clear);
        }
    }

    public static class ImageConversion
    {
        static uint[] s_Crc;

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            int w = tex.width, h = tex.height, bpp = alpha ? 4 : 3;
            Color32[] px = tex.GetPixels32();
            var raw = new byte[h * (w * bpp + 1)];
            int o = 0;
            for (int y = h - 1; y >= 0; y--) // PNG rows go top to bottom, the texture's bottom to top
            {
                raw[o++] = 0; // no filter
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[y * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }
            var zipped = new MemoryStream();
            using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, (uint)w); BigEndian(header, 4, (uint)h);
            header[8] = 8; header[9] = (byte)(alpha ? 6 : 2); // 8 bits per channel, RGBA or RGB
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", zipped.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            BigEndian(b, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            Buffer.BlockCopy(data, 0, b, 8, data.Length);
            BigEndian(b, 8 + data.Length, Crc(b, 4, 4 + data.Length));
            s.Write(b, 0, b.Length);
        }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static uint Crc(byte[] b, int start, int count)
        {
            if (s_Crc == null)
            {
                s_Crc = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    s_Crc[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++) crc = s_Crc[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
