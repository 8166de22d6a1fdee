// Stand-in for Unity's ImageConversion (Texture2D.EncodeToPNG / LoadImage): textures hold no pixels
// here, so a texture's PNG is the one it was loaded from, or a blank (transparent) PNG of its size.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// Returns the stored PNG bytes rather than encoding pixels as Unity does, so a loaded
        /// texture gives back exactly what it was loaded from.
        /// </summary>
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.png ?? BlankPng(tex.width, tex.height);

        /// <summary>Takes the size from the PNG's header; false (texture unchanged) when the data is no PNG.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++) if (data[i] != signature[i]) return false;
            // Only the size in the header is read; the image is not decoded, where Unity decodes
            // it and also accepts JPG data.
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            tex.png = (byte[])data.Clone();
            return true;
        }

        static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];

        static byte[] BlankPng(int width, int height)
        {
            var output = new MemoryStream();
            output.Write(signature, 0, signature.Length);
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;  // bits per channel
            header[9] = 6;  // RGBA
            Chunk(output, "IHDR", header);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 4];  // filter byte 0, then transparent pixels
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            Chunk(output, "IDAT", pixels.ToArray());
            Chunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        static void Chunk(Stream output, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            output.Write(head, 0, 8);
            output.Write(data, 0, data.Length);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, (int)Crc32(head, 4, 4, data));
            output.Write(crc, 0, 4);
        }

        static void WriteBigEndian(byte[] into, int at, int value)
        {
            into[at] = (byte)(value >> 24); into[at + 1] = (byte)(value >> 16);
            into[at + 2] = (byte)(value >> 8); into[at + 3] = (byte)value;
        }

        static uint Crc32(byte[] head, int offset, int count, byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            void Add(byte b)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            for (int i = offset; i < offset + count; i++) Add(head[i]);
            foreach (var b in data) Add(b);
            return crc ^ 0xFFFFFFFF;
        }
    }
}
