// Stand-in for UnityEngine.Texture2D (Unity engine, not available here): no pixels; ReadPixels and Apply do nothing,
// EncodeToPNG writes a valid blank (black, opaque) PNG of the texture's size, LoadImage takes the size from a PNG header.
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Keeps only size, format and the mip flag; EncodeToPNG builds a real PNG file from one black
    /// row repeated for every line through a zlib stream, with a CRC on each chunk, and LoadImage
    /// reads only the header back.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        private TextureFormat m_format = TextureFormat.RGBA32;
        private bool m_mipChain = true;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            name = "";
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_format = format;
            m_mipChain = mipChain;
            name = "";
        }

        public TextureFormat format
        {
            get { return m_format; }
        }

        public int mipmapCount
        {
            get { return m_mipChain ? 1 + (int)System.Math.Floor(System.Math.Log(System.Math.Max(1, System.Math.Max(width, height)), 2)) : 1; }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = m_format != TextureFormat.RGB24 && m_format != TextureFormat.RGB565;
            return EncodeBlankPNG(System.Math.Max(1, width), System.Math.Max(1, height), alpha);
        }

        /// <summary>Reads width and height from a PNG's IHDR chunk; false (and no change) for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also decodes JPG and replaces the pixels; here only a PNG header
            // is read, and only width, height and format change.
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != s_signature[i])
                {
                    return false;
                }
            }
            if (data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R')
            {
                return false;
            }
            width = ReadInt32BE(data, 16);
            height = ReadInt32BE(data, 20);
            m_format = data.Length > 25 && data[25] == 2 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            return true;
        }

        private static readonly byte[] s_signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>A blank PNG: 8-bit RGB or RGBA, every pixel black (alpha 255), rows unfiltered.</summary>
        internal static byte[] EncodeBlankPNG(int width, int height, bool alpha)
        {
            int channels = alpha ? 4 : 3;
            int rowLength = 1 + width * channels;
            byte[] row = new byte[rowLength];
            if (alpha)
            {
                for (int x = 0; x < width; x++)
                {
                    row[1 + x * 4 + 3] = 255;
                }
            }

            byte[] compressed;
            using (MemoryStream packed = new MemoryStream())
            {
                using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Fastest, true))
                {
                    for (int y = 0; y < height; y++)
                    {
                        zlib.Write(row, 0, rowLength);
                    }
                }
                compressed = packed.ToArray();
            }

            byte[] header = new byte[13];
            WriteInt32BE(header, 0, width);
            WriteInt32BE(header, 4, height);
            header[8] = 8;                          // bit depth
            header[9] = (byte)(alpha ? 6 : 2);      // colour type: RGBA or RGB
            header[10] = 0;                         // deflate
            header[11] = 0;                         // adaptive filtering
            header[12] = 0;                         // no interlace

            using (MemoryStream png = new MemoryStream())
            {
                png.Write(s_signature, 0, s_signature.Length);
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[12 + data.Length];
            WriteInt32BE(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            System.Buffer.BlockCopy(data, 0, chunk, 8, data.Length);
            WriteInt32BE(chunk, 8 + data.Length, (int)Crc32.Compute(chunk, 4, 4 + data.Length));
            stream.Write(chunk, 0, chunk.Length);
        }

        private static void WriteInt32BE(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static int ReadInt32BE(byte[] buffer, int offset)
        {
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }
}
