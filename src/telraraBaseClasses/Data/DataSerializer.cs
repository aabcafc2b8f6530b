/*
 * These classes save and load project data records grouped by a string key, in CSV or XML. Both
 * deserializers append to the given dictionary through add and create the list for a new key.
 * Existing entries are kept, and loading twice duplicates records. Progress is given in percent:
 * CSV writing reports once per key, and the other operations report 100 at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace telrara.Data
{
    /// <summary>
    /// Сохранение и загрузка записей данных проекта: источник данных -> список записей.
    /// </summary>
    public abstract class DataSerializer
    {
        /// <summary>
        /// The invariant culture keeps file numbers and dates independent of the culture that App
        /// applies at startup.
        /// </summary>
        protected static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public abstract void serialize(Dictionary<string, List<IDataRecord>> data, Stream stream, Action<int>? progress = null);

        public abstract void deserialize(Dictionary<string, List<IDataRecord>> data, Stream stream, Action<int>? progress = null);

        protected static void add(Dictionary<string, List<IDataRecord>> data, string key, IDataRecord record)
        {
            // The list for a key is created on its first use.
            if (!data.TryGetValue(key, out List<IDataRecord>? list)) data[key] = list = new List<IDataRecord>();
            list.Add(record);
        }

        protected sealed class CDataRecord : IDataRecord
        {
            public string SourceID { get; set; } = string.Empty;
            public string Tag { get; set; } = string.Empty;
            public DateTime MeasureTime { get; set; }
            public string ParameterName { get; set; } = string.Empty;
            public double RelativeTime { get; set; }
            public double Value { get; set; }
            /// <summary>
            /// This is a shallow copy, but every member is a string or a value type, so the copy
            /// does not share mutable state.
            /// </summary>
            public object Clone() => MemberwiseClone();
        }
    }

    /// <summary>
    /// CSV (разделитель ";"): Key;SourceID;Tag;MeasureTime;ParameterName;RelativeTime;Value, текстовые поля в кавычках.
    /// </summary>
    public class CSVDataSerializer : DataSerializer
    {
        private const string Header = "Key;SourceID;Tag;MeasureTime;ParameterName;RelativeTime;Value";

        /// <summary>
        /// For example, a"b is written as "a""b" and null as "".
        /// </summary>
        private static string quote(string s) => "\"" + (s ?? string.Empty).Replace("\"", "\"\"") + "\"";

        public override void serialize(Dictionary<string, List<IDataRecord>> data, Stream stream, Action<int>? progress = null)
        {
            // leaveOpen is true, so the caller keeps the stream. The writer is not disposed, which
            // is why it is flushed at the end.
            var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true);
            writer.WriteLine(Header);
            int i = 0;
            // A null dictionary writes only the header and reports no progress.
            foreach (KeyValuePair<string, List<IDataRecord>> pair in data ?? new Dictionary<string, List<IDataRecord>>())
            {
                foreach (IDataRecord r in pair.Value)
                    writer.WriteLine(string.Join(";", quote(pair.Key), quote(r.SourceID), quote(r.Tag), r.MeasureTime.ToString("o", Invariant),
                        quote(r.ParameterName), r.RelativeTime.ToString("R", Invariant), r.Value.ToString("R", Invariant)));
                // With 4 keys the progress is 25, 50, 75 and 100, each reported after that key's
                // records.
                progress?.Invoke(++i * 100 / data!.Count);
            }
            writer.Flush();
        }

        public override void deserialize(Dictionary<string, List<IDataRecord>> data, Stream stream, Action<int>? progress = null)
        {
            // Encoding is detected from a byte order mark. Disposing the reader leaves the stream
            // open.
            using var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true);
            // The first line read is the header and is skipped by the loop's own read.
            string? line = reader.ReadLine();
            while ((line = reader.ReadLine()) != null)
            {
                List<string> f = split(line);
                // Rows with fewer than seven fields are skipped silently, and extra fields are
                // ignored.
                if (f.Count < 7) continue;
                // A malformed date or number throws and stops loading. Records added before it
                // stay in the dictionary.
                add(data, f[0], new CDataRecord
                {
                    SourceID = f[1], Tag = f[2], MeasureTime = DateTime.Parse(f[3], Invariant, DateTimeStyles.RoundtripKind), ParameterName = f[4],
                    RelativeTime = double.Parse(f[5], Invariant), Value = double.Parse(f[6], Invariant),
                });
            }
            progress?.Invoke(100);
        }

        private static List<string> split(string line)
        {
            var fields = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                // Inside quotes, a doubled quote becomes one quote, and a lone quote toggles
                // quoted mode so separators inside quotes stay in the field. For example,
                // "a;b";"x""y" gives a;b and x"y.
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                else if (c == '"') quoted = !quoted;
                else if (c == ';' && !quoted) { fields.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(c);
            }
            // The last field is added after the loop, so n separators give n+1 fields, and an
            // empty line gives one empty field.
            fields.Add(sb.ToString());
            return fields;
        }
    }

    /// <summary>
    /// Прежний формат "/data.xml": &lt;Data&gt;&lt;Record Key="" SourceID="" Tag="" MeasureTime="" ParameterName="" RelativeTime="" Value=""/&gt;.
    /// </summary>
    public class XMLDataSerializer : DataSerializer
    {
        public override void serialize(Dictionary<string, List<IDataRecord>> data, Stream stream, Action<int>? progress = null)
        {
            // Records from all keys go under one Data root. XAttribute formats dates and doubles
            // by XML rules, not by the current culture.
            new XElement("Data", data.SelectMany(pair => pair.Value.Select(r => new XElement("Record",
                new XAttribute("Key", pair.Key), new XAttribute("SourceID", r.SourceID ?? string.Empty), new XAttribute("Tag", r.Tag ?? string.Empty),
                new XAttribute("MeasureTime", r.MeasureTime), new XAttribute("ParameterName", r.ParameterName ?? string.Empty),
                new XAttribute("RelativeTime", r.RelativeTime), new XAttribute("Value", r.Value))))).Save(stream);
            progress?.Invoke(100);
        }

        public override void deserialize(Dictionary<string, List<IDataRecord>> data, Stream stream, Action<int>? progress = null)
        {
            // A missing root or no Record elements adds nothing. Missing attributes become empty
            // text, the default date or 0, and a malformed value throws.
            foreach (XElement e in XDocument.Load(stream).Root?.Elements("Record") ?? Enumerable.Empty<XElement>())
                add(data, (string?)e.Attribute("Key") ?? string.Empty, new CDataRecord
                {
                    SourceID = (string?)e.Attribute("SourceID") ?? string.Empty, Tag = (string?)e.Attribute("Tag") ?? string.Empty,
                    MeasureTime = (DateTime?)e.Attribute("MeasureTime") ?? default, ParameterName = (string?)e.Attribute("ParameterName") ?? string.Empty,
                    RelativeTime = (double?)e.Attribute("RelativeTime") ?? 0, Value = (double?)e.Attribute("Value") ?? 0,
                });
            progress?.Invoke(100);
        }
    }
}
