// Stand-in for the Unity engine (UnityEngine): PNG writing and reading for Texture2D (8-bit RGBA/RGB/grey, non-interlaced).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine.StandIn
{
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        static uint Crc(byte[] type, byte[] data)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; crcTable[n] = c; }
            }
            uint crc = 0xFFFFFFFF;
            foreach (var b in type) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (var b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFF;
        }

        static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static uint BE(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);

        static void Chunk(Stream s, string type, byte[] data)
        {
            var t = Encoding.ASCII.GetBytes(type);
            BE(s, (uint)data.Length); s.Write(t); s.Write(data); BE(s, Crc(t, data));
        }

        // Texture rows run bottom-up (Unity), PNG rows top-down.
        public static byte[] Encode(int w, int h, Color32[] px)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = h - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < w; x++) { var c = px[y * w + x]; z.WriteByte(c.r); z.WriteByte(c.g); z.WriteByte(c.b); z.WriteByte(c.a); }
                }
            var ms = new MemoryStream();
            ms.Write(Signature);
            var hdr = new MemoryStream();
            // Always writes 8-bit RGBA (colour type 6) with filter 0 on every row, whatever the
            // texture's format.
            BE(hdr, (uint)w); BE(hdr, (uint)h); hdr.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(ms, "IHDR", hdr.ToArray());
            Chunk(ms, "IDAT", raw.ToArray());
            Chunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        public static (int width, int height, Color32[] pixels)? Decode(byte[] data)
        {
            if (data == null || data.Length < 33 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return null;
            int w = 0, h = 0, colorType = 0, channels = 0;
            var idat = new MemoryStream();
            for (int o = 8; o + 8 <= data.Length;)
            {
                int len = (int)BE(data, o);
                var type = Encoding.ASCII.GetString(data, o + 4, 4);
                if (type == "IHDR")
                {
                    w = (int)BE(data, o + 8); h = (int)BE(data, o + 12); colorType = data[o + 17];
                    // A 16-bit or interlaced file gives null here, though Unity's image loading
                    // reads both.
                    if (data[o + 16] != 8 || data[o + 20] != 0) return null;
                    // A palette image (colour type 3) maps to 0 channels and so gives null, where
                    // Unity's ImageConversion.LoadImage accepts palette PNGs.
                    channels = colorType switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
                    if (channels == 0) return null;
                }
                else if (type == "IDAT") idat.Write(data, o + 8, len);
                else if (type == "IEND") break;
                o += 12 + len;
            }
            var raw = new MemoryStream();
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            var b = raw.ToArray();
            int stride = w * channels;
            var prev = new byte[stride];
            var px = new Color32[w * h];
            for (int row = 0; row < h; row++)
            {
                int start = row * (stride + 1);
                byte filter = b[start];
                var cur = new byte[stride];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, up = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int x = b[start + 1 + i];
                    cur[i] = (byte)(filter switch { 1 => x + a, 2 => x + up, 3 => x + (a + up) / 2, 4 => x + Paeth(a, up, c), _ => x });
                }
                for (int x = 0; x < w; x++)
                {
                    int i = x * channels;
                    var col = channels switch
                    {
                        1 => new Color32(cur[i], cur[i], cur[i], 255),
                        2 => new Color32(cur[i], cur[i], cur[i], cur[i + 1]),
                        3 => new Color32(cur[i], cur[i + 1], cur[i + 2], 255),
                        _ => new Color32(cur[i], cur[i + 1], cur[i + 2], cur[i + 3]),
                    };
                    px[(h - 1 - row) * w + x] = col;
                }
                prev = cur;
            }
            return (w, h, px);
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
