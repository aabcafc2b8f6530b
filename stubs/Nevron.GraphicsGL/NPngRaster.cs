// Stand-in for Nevron.GraphicsGL (chart renderer's raster output): draws no chart; writes a blank white PNG of the requested size and resolution.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Nevron.GraphicsGL
{
    public static class NPngRaster
    {
        /// <summary>Записывает белое изображение width×height (RGB, 8 бит) в формате PNG с разрешением dpiX×dpiY.</summary>
        public static void Write(Stream stream, int width, int height, float dpiX, float dpiY)
        {
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            PutInt(header, 0, width);
            PutInt(header, 4, height);
            header[8] = 8;  // бит на канал
            header[9] = 2;  // RGB
            WriteChunk(stream, "IHDR", header);

            var phys = new byte[9];
            PutInt(phys, 0, (int)Math.Round(dpiX / 0.0254));  // точек на метр
            PutInt(phys, 4, (int)Math.Round(dpiY / 0.0254));
            phys[8] = 1;
            WriteChunk(stream, "pHYs", phys);

            var data = new MemoryStream();
            using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 3];  // байт фильтра 0, затем пиксели
                Array.Fill(row, (byte)255, 1, width * 3);
                for (int y = 0; y < height; y++)
                    zlib.Write(row);
            }
            WriteChunk(stream, "IDAT", data.ToArray());
            WriteChunk(stream, "IEND", Array.Empty<byte>());
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[12 + data.Length];
            PutInt(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            PutInt(chunk, 8 + data.Length, (int)Crc32(chunk, 4, 4 + data.Length));
            stream.Write(chunk);
        }

        private static uint Crc32(byte[] bytes, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= bytes[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        private static void PutInt(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }
    }
}
