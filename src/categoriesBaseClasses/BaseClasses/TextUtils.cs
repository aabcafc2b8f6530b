/*
 * Greedy word wrap for tooltips. Words split on spaces are appended while the current line stays
 * within maxLineLength; otherwise a newline starts a new line. Example with a limit of 10: "aaaa
 * bbbb cccc" becomes "aaaa bbbb" (9 characters), then a newline, then "cccc", because 9 + 1 + 4 =
 * 14 exceeds 10.
 */
using System.Text;

namespace categories.BaseClasses
{
    public static class TextUtils
    {
        public static string WrapToolTip(this string text, int maxLineLength = 80)
        {
            if (string.IsNullOrEmpty(text) || maxLineLength <= 0)
                return text;

            var sb = new StringBuilder(text.Length + 16);
            var currentLength = 0;

            foreach (var part in text.Split(' '))
            {
                var lastBreakIndex = part.LastIndexOf('\n');
                if (lastBreakIndex >= 0)
                {
                    if (currentLength > 0)
                        sb.Append(' ');
                    sb.Append(part);
                    // A word that already contains a newline restarts the count at the characters
                    // after its last newline.
                    currentLength = part.Length - lastBreakIndex - 1;
                    continue;
                }

                // A single word longer than the limit is placed on its own line but never split.
                if (currentLength > 0 && currentLength + 1 + part.Length > maxLineLength)
                {
                    sb.Append('\n').Append(part);
                    currentLength = part.Length;
                    continue;
                }

                if (currentLength > 0)
                {
                    sb.Append(' ');
                    currentLength++;
                }

                sb.Append(part);
                currentLength += part.Length;
            }

            return sb.ToString();
        }
    }
}
