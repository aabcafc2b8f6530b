/*
 * Checks that the chart image exporter writes a valid PNG at the requested pixel size. The test
 * renders a chart into a memory stream. DecodePng then parses the bytes itself: it checks the
 * signature and every chunk CRC, checks that IEND ends the file, and checks that the inflated
 * image data holds one filter byte plus three RGB bytes per pixel in each row.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using Nevron.Chart;
using Nevron.GraphicsCore;
using Xunit;

namespace Categories.Tests
{
    public class ChartExportTests
    {
        // Разбирает PNG: сигнатура, блоки (длина, тип, данные, CRC), размер из IHDR, распакованные строки IDAT.
        static (int Width, int Height) DecodePng(byte[] png)
        {
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
            int width = 0, height = 0;
            var idat = new MemoryStream();
            for (int pos = 8; pos < png.Length;)
            {
                int length = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(pos));
                string type = System.Text.Encoding.ASCII.GetString(png, pos + 4, 4);
                uint crc = 0xFFFFFFFF;
                // The CRC-32 uses the reflected polynomial 0xEDB88320 and covers the 4 type bytes
                // and the data, not the length field.
                foreach (byte b in png.AsSpan(pos + 4, length + 4))
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
                // The running value is complemented at the end, as the PNG CRC requires.
                Assert.Equal(~crc, BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(pos + 8 + length)));
                if (type == "IHDR") { width = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(pos + 8)); height = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(pos + 12)); }
                if (type == "IDAT") idat.Write(png, pos + 8, length);
                // Steps over the 4-byte length, the 4-byte type, the data and the 4-byte CRC.
                pos += 12 + length;
                // IEND must be the last chunk, so after it the position must equal the file
                // length.
                if (type == "IEND") Assert.Equal(png.Length, pos);
            }
            idat.Position = 0;
            var pixels = new MemoryStream();
            // The IDAT chunks are joined before inflating because one zlib stream may span several
            // chunks.
            using (var zlib = new ZLibStream(idat, CompressionMode.Decompress)) zlib.CopyTo(pixels);
            // For 1440×960 this is 960 × (1 + 4320) = 4,148,160 bytes, so any other colour type,
            // bit depth or interlacing fails here.
            Assert.Equal(height * (1 + 3 * width), pixels.Length);
            return (width, height);
        }

        // Изображение графика для отчёта: PNG заданного размера (как CBuildingPieChart.SaveToStream)
        [Fact]
        public void ChartImageIsPngOfRequestedSize()
        {
            var stream = new MemoryStream();
            new NImageExporter().SaveToStream(stream, new NSize(1440, 960), new NResolution(300, 300), new NPngImageFormat());
            Assert.Equal((1440, 960), DecodePng(stream.ToArray()));
        }
    }
}
