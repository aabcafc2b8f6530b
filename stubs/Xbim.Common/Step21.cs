// Stand-in for Xbim.Common (IFC toolkit, small working replacement): the ISO 10303-21 (STEP) file reader and the common types the import names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Xbim.Common;

namespace Xbim.Common
{
    public delegate void ReportProgressDelegate(int percentProgress, object userState);

    /// <summary>Данные автора изменений; при чтении модели не используются.</summary>
    public class XbimEditorCredentials { }

    public interface IPersistEntity
    {
        /// <summary>
        /// This interface has only EntityLabel, unlike Xbim.Common, whose IPersistEntity also
        /// exposes the owning model and other members.
        /// </summary>
        int EntityLabel { get; }
    }
}

namespace Xbim.IO
{
    /// <summary>
    /// Only Read exists here, whereas xBIM's XbimDBAccess also has ReadWrite and Exclusive.
    /// </summary>
    public enum XbimDBAccess { Read }
}

namespace Xbim.IO.Step21
{
    /// <summary>Ссылка на экземпляр #label.</summary>
    public readonly record struct StepRef(int Label);
    /// <summary>Значение перечисления .NAME.</summary>
    public readonly record struct StepEnum(string Name);
    /// <summary>Типизированное значение NAME(value), например IFCLABEL('...').</summary>
    public sealed record StepTyped(string Type, object Value);

    /// <summary>
    /// Файл STEP, прочитанный в память: для каждого экземпляра #label - имя сущности и начало её аргументов.
    /// Аргументы разбираются по запросу: $ и * - null, строка, число (double), StepEnum, StepRef, StepTyped, список (List&lt;object&gt;).
    /// </summary>
    public sealed class StepFile
    {
        private readonly string _text;
        private readonly Dictionary<int, (string Name, int Args)> _records = new Dictionary<int, (string, int)>();
        private int _pos;

        static StepFile() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        public StepFile(string text, ReportProgressDelegate progress = null)
        {
            _text = text;
            int reported = -1;
            while (SkipSpace())
            {
                if (_text[_pos] == '#')
                {
                    _pos++;
                    int label = (int)ReadNumber();
                    SkipSpace();
                    Expect('=');
                    SkipSpace();
                    string name = _text[_pos] == '(' ? null : ReadKeyword();  // сложный экземпляр (A()B()) не разбирается
                    SkipSpace();
                    _records[label] = (name, _pos);
                }
                SkipStatement();
                int percent = (int)(100L * _pos / Math.Max(1, _text.Length));
                if (percent != reported)
                    progress?.Invoke(reported = percent, null);
            }
            if (reported != 100) progress?.Invoke(100, null);
        }

        public static StepFile Read(string path, ReportProgressDelegate progress = null, int codePage = -1)
        {
            Encoding encoding = codePage > 0 ? Encoding.GetEncoding(codePage) : new UTF8Encoding(false);
            return new StepFile(File.ReadAllText(path, encoding), progress);
        }

        public IEnumerable<int> Labels => _records.Keys;

        /// <summary>Имя сущности экземпляра в верхнем регистре (IFCSPACE) или null.</summary>
        public string EntityName(int label) => _records.TryGetValue(label, out var r) ? r.Name : null;

        /// <summary>Аргументы экземпляра.</summary>
        public List<object> Arguments(int label)
        {
            if (!_records.TryGetValue(label, out var r) || r.Name == null) return new List<object>();
            _pos = r.Args;
            return ReadValue() as List<object> ?? new List<object>();
        }

        private object ReadValue()
        {
            SkipSpace();
            char c = _text[_pos];
            switch (c)
            {
                case '$': case '*': _pos++; return null;
                case '\'': return ReadString();
                case '"': { int end = _text.IndexOf('"', _pos + 1); var hex = _text.Substring(_pos + 1, end - _pos - 1); _pos = end + 1; return hex; }
                case '#': _pos++; return new StepRef((int)ReadNumber());
                case '.': { int end = _text.IndexOf('.', _pos + 1); var name = _text.Substring(_pos + 1, end - _pos - 1); _pos = end + 1; return new StepEnum(name); }
                case '(':
                {
                    _pos++;
                    var list = new List<object>();
                    SkipSpace();
                    if (_text[_pos] == ')') { _pos++; return list; }
                    while (true)
                    {
                        list.Add(ReadValue());
                        SkipSpace();
                        if (_text[_pos++] == ')') return list;  // иначе запятая
                    }
                }
            }
            if (char.IsLetter(c))
            {
                string type = ReadKeyword();
                SkipSpace();
                Expect('(');
                var value = ReadValue();
                SkipSpace();
                Expect(')');
                return new StepTyped(type, value);
            }
            return ReadNumber();
        }

        private double ReadNumber()
        {
            int start = _pos;
            while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || "+-.Ee".IndexOf(_text[_pos]) >= 0)) _pos++;
            return double.Parse(_text.AsSpan(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private string ReadKeyword()
        {
            int start = _pos;
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_' || _text[_pos] == '-')) _pos++;
            return _text.Substring(start, _pos - start).ToUpperInvariant();
        }

        private string ReadString()
        {
            var raw = new StringBuilder();
            for (_pos++; ; _pos++)
            {
                if (_text[_pos] == '\'')
                {
                    if (_pos + 1 < _text.Length && _text[_pos + 1] == '\'') { raw.Append('\''); _pos++; continue; }
                    _pos++;
                    return DecodeString(raw.ToString());
                }
                if (_text[_pos] != '\r' && _text[_pos] != '\n') raw.Append(_text[_pos]);  // перенос строки внутри строки не значим
            }
        }

        /// <summary>
        /// Раскодирует управляющие последовательности строки STEP: \\, \X\hh (ISO 8859-1), \S\c и \P?\ (кодовая страница ISO 8859),
        /// \X2\hhhh...\X0\ (UTF-16), \X4\hhhhhhhh...\X0\ (UTF-32).
        /// </summary>
        public static string DecodeString(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder();
            var page = Encoding.Latin1;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
                string rest = s.Substring(i);
                if (rest.StartsWith("\\\\")) { sb.Append('\\'); i++; }
                else if (rest.StartsWith("\\X2\\") || rest.StartsWith("\\X4\\"))
                {
                    int width = rest[2] == '2' ? 4 : 8, end = s.IndexOf("\\X0\\", i + 4, StringComparison.Ordinal);
                    if (end < 0) end = s.Length;
                    for (int j = i + 4; j + width <= end; j += width)
                    {
                        int code = int.Parse(s.AsSpan(j, width), NumberStyles.HexNumber);
                        if (width == 4) sb.Append((char)code); else sb.Append(char.ConvertFromUtf32(code));
                    }
                    i = Math.Min(end + 3, s.Length);
                }
                else if (rest.StartsWith("\\X\\") && rest.Length >= 5) { sb.Append((char)int.Parse(rest.AsSpan(3, 2), NumberStyles.HexNumber)); i += 4; }
                else if (rest.StartsWith("\\S\\") && rest.Length >= 4) { sb.Append(page.GetString(new[] { (byte)(rest[3] + 128) })); i += 3; }
                else if (rest.Length >= 4 && rest[1] == 'P' && rest[3] == '\\' && rest[2] >= 'A' && rest[2] <= 'I')
                {
                    page = Encoding.GetEncoding(28590 + rest[2] - 'A' + 1);  // ISO 8859-1 ... 8859-9
                    i += 3;
                }
                else sb.Append('\\');
            }
            return sb.ToString();
        }

        private bool SkipSpace()
        {
            while (_pos < _text.Length)
            {
                if (char.IsWhiteSpace(_text[_pos])) _pos++;
                else if (string.CompareOrdinal(_text, _pos, "/*", 0, 2) == 0)
                {
                    int end = _text.IndexOf("*/", _pos + 2, StringComparison.Ordinal);
                    _pos = end < 0 ? _text.Length : end + 2;
                }
                else return true;
            }
            return false;
        }

        // до ';' вне строк
        private void SkipStatement()
        {
            bool inString = false;
            for (; _pos < _text.Length; _pos++)
            {
                if (_text[_pos] == '\'') inString = !inString;
                else if (_text[_pos] == ';' && !inString) { _pos++; return; }
            }
        }

        private void Expect(char c)
        {
            if (_pos >= _text.Length || _text[_pos] != c)
                throw new FormatException($"STEP: ожидался символ '{c}' в позиции {_pos}");
            _pos++;
        }
    }
}
