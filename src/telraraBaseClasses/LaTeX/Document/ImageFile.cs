/*
 * Identifies an image format from its leading signature bytes, then reads the pixel dimensions
 * from that format's header fields. LatexToDocx uses the format to pick the image part type and
 * the size to get the drawing's aspect ratio.
 */
namespace LaTeX.Document
{
    /// <summary>
    /// Тип и размер картинки по её заголовку: файлы диаграмм создаются через Path.GetTempFileName
    /// и имеют расширение .tmp, так что расширению верить нельзя.
    /// </summary>
    internal static class ImageFile
    {
        public static string Mime(byte[] b)
        {
            // Returns null for anything not recognised; the length checks keep the signature tests
            // in range.
            if (b.Length > 8 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return "image/png";
            if (b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8) return "image/jpeg";
            if (b.Length > 6 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F') return "image/gif";
            if (b.Length > 26 && b[0] == 'B' && b[1] == 'M') return "image/bmp";
            return null;
        }

        /// <summary>Размер в пикселях; false, если заголовок не разобран.</summary>
        public static bool TrySize(byte[] b, out int width, out int height)
        {
            width = height = 0;
            switch (Mime(b))
            {
                case "image/png":
                    if (b.Length < 24) return false;
                    // Big-endian 32-bit values; e.g. bytes 00 00 01 F4 give a width of 500.
                    width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                    height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                    break;
                case "image/gif":
                    // Little-endian 16-bit values.
                    width = b[6] | (b[7] << 8);
                    height = b[8] | (b[9] << 8);
                    break;
                case "image/bmp":
                    width = b[18] | (b[19] << 8) | (b[20] << 16) | (b[21] << 24);
                    // Little-endian 32-bit values; the height is taken as absolute because it can
                    // be stored as a negative number.
                    height = System.Math.Abs(b[22] | (b[23] << 8) | (b[24] << 16) | (b[25] << 24));
                    break;
                case "image/jpeg":
                    // ищем маркер SOFn (C0..CF, кроме C4, C8, CC)
                    for (int i = 2; i + 9 < b.Length;)
                    {
                        if (b[i] != 0xFF) { i++; continue; }
                        int marker = b[i + 1];
                        if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        {
                            height = (b[i + 5] << 8) | b[i + 6];
                            width = (b[i + 7] << 8) | b[i + 8];
                            break;
                        }
                        // Markers without a length field advance by two bytes, and a repeated FF
                        // advances by one. Other segments skip the marker plus their big-endian
                        // length; e.g. a length of 0x0010 moves i forward by 18.
                        if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF) { i += marker == 0xFF ? 1 : 2; continue; }
                        i += 2 + ((b[i + 2] << 8) | b[i + 3]);
                    }
                    break;
            }
            // A header that yields a zero or negative size counts as not parsed.
            return width > 0 && height > 0;
        }
    }
}
