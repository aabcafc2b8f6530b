/*
 * Escapes characters that LaTeX treats as special so that user text prints literally.
 */
using System;
using System.Text;

namespace LaTeX
{
    public static class StringExtentions
    {
        // switch с требуемыми символами, чтобы LaTeX их выводил правильно
        public static string ToLatexValidString(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            // Быстрый путь: если нет ни одного спецсимвола — возвращаем как есть
            if (str.IndexOfAny(new[] { '_', '{', '}', '$', '&', '#', '%', '\\' }) == -1)
                return str;

            var sb = new StringBuilder(str.Length + 10); // заранее с запасом

            foreach (char c in str)
            {
                switch (c)
                {
                    case '\\':
                        // \\ would mean a line break, so a backslash is written as the
                        // \textbackslash{} command.
                        sb.Append(@"\textbackslash{}");
                        break;
                    case '{':
                    case '}':
                    case '$':
                    case '&':
                    case '#':
                    case '%':
                    case '_':
                        // A preceding backslash escapes these characters: a_b% becomes a\_b\%.
                        sb.Append('\\').Append(c);
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            return sb.ToString();
        }
    }
}
