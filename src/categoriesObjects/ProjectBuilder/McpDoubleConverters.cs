/*
 * Lets a double arrive in JSON either as a number token or as a loosely written string. The
 * non-nullable converter returns the number, or the result of TryParse for a string, and throws
 * JsonException otherwise. The nullable converter uses the same TryParse but turns JSON null and
 * unparsable strings into null instead of throwing. TryParse copies only the leading numeric part
 * of the text into a buffer, turning a comma into a point, and parses that buffer with the
 * invariant culture. Both writers emit plain JSON numbers.
 */
using categories.BaseClasses;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace categories.ProjectBuilder
{
    /// <summary>Число, которое может быть записано строкой или с другим разделителем дробной части — читаем столько, сколько прочитаем
    /// (например, "1 /5" читается как 1, а не вызывает ошибку — дальше уже решает проверка значения).</summary>
    public class McpDoubleConverter : JsonConverter<double>
    {
        public override double Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Number)
                return reader.GetDouble();
            // A string that TryParse rejects falls through to the exception, so "abc" fails here;
            // the nullable converter returns null for the same input.
            if (reader.TokenType == JsonTokenType.String && TryParse(reader.GetString(), out var value))
                return value;
            throw new JsonException($"Не удалось получить число из значения типа {reader.TokenType}");
        }

        /// <summary>
        /// Writing never produces a string, so a value read from "1,5" is written back as the
        /// number 1.5.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options) =>
            writer.WriteNumberValue(value);

        /// <summary>Разбирает начало строки до невалидного символа (цифры, знак, десятичная точка/запятая);
        /// пробелы внутри числа (как разделители тысяч) пропускаются.</summary>
        internal static bool TryParse(string text, out double value)
        {
            // Keeps the out value defined on the early return for blank text; when the final
            // double.TryParse fails it also leaves 0.
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            var builder = new StringBuilder(text.Length);
            // Characters before the first digit, sign or separator are skipped, so "abc12" yields
            // 12. Once the buffer has content, the first unexpected character ends the scan, so
            // "1e5" yields 1 and "1 /5" yields 1.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.IsDigit(c))
                    builder.Append(c);
                else if (c == '.' || c == ',')
                {
                    // A separator with nothing before it, or a second separator, ends the scan:
                    // ".5" leaves an empty buffer and fails, and "1.2.3" yields 1.2.
                    if (builder.Length == 0 || builder.ToString().Contains("."))
                        break;
                    builder.Append('.');
                }
                else if ((c == '-' || c == '+') && builder.Length == 0)
                    builder.Append(c);
                else if (char.IsWhiteSpace(c) || c == '\u00A0')
                {
                    // Leading blanks are skipped before the number starts.
                    if (builder.Length == 0)
                        continue;
                    // A blank at the very end of the text ends the scan.
                    if (i + 1 >= text.Length)
                        break;
                    // A blank followed by a digit is treated as a thousands separator, so "12
                    // 345,6" builds "12345.6". A blank followed by anything else ends the number.
                    if (char.IsDigit(text[i + 1]))
                        continue;
                    break;
                }
                else if (builder.Length > 0)
                    break;
            }
            // The buffer holds only digits, at most one point and a leading sign, so the invariant
            // culture reads it the same on every machine. A buffer of only "-" fails here.
            return double.TryParse(builder.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }

    /// <summary>
    /// Same input rules as McpDoubleConverter, but an empty or unreadable string becomes null, so
    /// an optional field can be left as "" without breaking deserialization.
    /// </summary>
    public class McpNullableDoubleConverter : JsonConverter<double?>
    {
        public override double? Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;
            if (reader.TokenType == JsonTokenType.Number)
                return reader.GetDouble();
            if (reader.TokenType == JsonTokenType.String)
                return McpDoubleConverter.TryParse(reader.GetString(), out var value) ? value : (double?)null;
            throw new JsonException($"Не удалось получить число из значения типа {reader.TokenType}");
        }

        /// <summary>
        /// Null is written as JSON null, so the property is kept in the output rather than dropped.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, double? value, JsonSerializerOptions options)
        {
            if (value.HasValue)
                writer.WriteNumberValue(value.Value);
            else
                writer.WriteNullValue();
        }
    }
}
