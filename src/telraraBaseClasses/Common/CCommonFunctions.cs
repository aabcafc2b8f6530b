/*
 * Static helpers shared across the program: tolerant number parsing and invariant formatting,
 * paths under the application and user-data directories, file copying checked by size, unique
 * numbered names, superscript exponents, fixed-width text, nearest-value lookup, interpolation,
 * and a comparer that orders objects by Order and then by name in natural order.
 */
using telrara.Objects;
using telrara.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace telrara.Common
{
    public static class CCommonFunctions
    {
        public static bool TryStrToDouble(this string str, out double value)
        {
            // First try: commas become dots and the text is parsed invariantly, so "3,14" gives
            // 3.14. If that fails, dots become commas and the current culture gets a second try.
            if (double.TryParse(str.Replace(",", "."), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }
            return double.TryParse(str.Replace(".", ","), out value);
        }

        public static string getFullFileNameFromCommonApp(string shortFileName)
        {
            // AppPaths.FromUserData also creates the parent directory of the returned path.
            return AppPaths.FromUserData(shortFileName);
        }

        public static string getFullFileNameFromExeApp(string shortFileName)
        {
            return AppPaths.FromBaseDirectory(shortFileName);
        }

        /// <summary>
        /// Files count as equal when both exist and their lengths match; contents are not compared.
        /// A missing source throws whether or not the destination exists.
        /// </summary>
        public static void CheckFileAndReplaceIfDifferent(string src, string dst)
        {
            bool need_copy = true;
            if (File.Exists(dst))
            {
                FileInfo fi_src = new FileInfo(src);
                FileInfo fi_dst = new FileInfo(dst);
                if (fi_src.Exists)
                {
                    if (fi_src.Length == fi_dst.Length)
                    {
                        need_copy = false;
                    }
                }
            }

            if (need_copy)
            {
                if (File.Exists(src))
                {
                    // Overwrites the destination; the length check afterwards turns a short copy
                    // into an exception.
                    File.Copy(src, dst, true);
                    FileInfo fi_src = new FileInfo(src);
                    FileInfo fi_dst = new FileInfo(dst);
                    if (fi_src.Length != fi_dst.Length)
                    {
                        throw new Exception(string.Format(Resources.FailedToCopyFileTo, src, dst));
                    }
                }
                else
                {
                    throw new Exception(string.Format(Resources.SourceFileDoesNotExistAndDstIsCorrupted, src, dst));
                }
            }
        }

        public static string GetNewNameWithCounter(this string baseName, IEnumerable<string> alreadyExistNames)
        {
            // Names start at "(2)": for "Plot" with "Plot (2)" taken, the result is "Plot (3)".
            // Once the counter reaches 1,000,000 that name is returned even if it already exists.
            // Each Contains call scans the sequence again.
            int counter = 2;
            const int maxVariant = 1_000_000;
            string result = $"{baseName} ({counter})";
            while (alreadyExistNames.Contains(result) && counter < maxVariant)
            {
                result = $"{baseName} ({++counter})";
            }
            return result;
        }

        public static string ToDoubleString(double value, string format = "")
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return value.ToString(CultureInfo.InvariantCulture);
                // always with dot separator 
            }

            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps ASCII codes to superscript characters; a default '\0' entry means the character has
        /// no superscript form.
        /// </summary>
        static readonly char[] _superScriptMap = new char[128];
        static CCommonFunctions()
        {
            // default:
            for (int i = 0; i < _superScriptMap.Length; i++)
            {
                _superScriptMap[i] = default;
            }

            // Only '-' and the ten digits get superscript forms, which covers the output of
            // int.ToString.
            _superScriptMap['-'] = '⁻';
            _superScriptMap['0'] = '⁰';
            _superScriptMap['1'] = '¹';
            _superScriptMap['2'] = '²';
            _superScriptMap['3'] = '³';
            _superScriptMap['4'] = '⁴';
            _superScriptMap['5'] = '⁵';
            _superScriptMap['6'] = '⁶';
            _superScriptMap['7'] = '⁷';
            _superScriptMap['8'] = '⁸';
            _superScriptMap['9'] = '⁹';
        }
        private static char CharToSuperScriptIfDigit(char digit)
        {
            // Characters at code 128 or above, and unmapped ASCII, pass through unchanged.
            if (digit < _superScriptMap.Length)
            {
                char sup = _superScriptMap[digit];
                if (sup != default)
                {
                    return sup;
                }
            }
            return digit;
        }
        /// <summary>
        /// Example: "-12" becomes "⁻¹²"; letters and other symbols are copied as they are.
        /// </summary>
        public static string StrToSuperScriptIfDigit(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            StringBuilder sb = new StringBuilder(str.Length);
            foreach (char sym in str)
            {
                sb.Append(CharToSuperScriptIfDigit(sym));
            }

            return sb.ToString();
        }

        public static string ToPowerOfTenString(int power)
        {
            // Example: power -3 gives "10⁻³".
            return "10" + StrToSuperScriptIfDigit(power.ToString());
        }

        /// <summary>
        /// Right-aligns str in a field of the given width: ("abc", 5) gives "  abc", while
        /// ("abcdef", 4) keeps the last four characters, "cdef". Blank input gives all spaces.
        /// </summary>
        public static string getFixedLineString(string str, int length)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return new string(' ', length);
            }
            else if (str.Length == length)
            {
                return str;
            }
            else if (str.Length > length)
            {
                return str.Substring(str.Length - length);
            }
            else
            {
                return new string(' ', length - str.Length) + str;
            }
        }

        public static int getMaxFileIndex(string[] fileNames)
        {
            if (fileNames == null)
            {
                return 0;
            }
            int maxIndex = 0;
            foreach (string fn in fileNames)
            {
                int fi = 0;
                // The number after the last '_' in the file name is the index: "run_12.dat" gives
                // 12. Names whose last part does not parse count as 0, so the result is never
                // below 0.
                string[] splitted = Path.GetFileNameWithoutExtension(fn).Split('_');
                if (splitted.Length > 0)
                {
                    int.TryParse(splitted.Last(), out fi);
                    if (fi > maxIndex)
                    {
                        maxIndex = fi;
                    }
                }
            }
            return maxIndex;
        }

        public static int getNearestIndex(List<double> values, double value)
        {
            int ind = 0;
            double diff = double.NaN;
            for (int i = 0; i < values.Count; ++i)
            {
                // NaN marks "no candidate yet". Because the test is strictly less-than, the first
                // of several equally close values wins. An empty list returns 0.
                if (double.IsNaN(diff) || (Math.Abs(values[i] - value) < diff))
                {
                    ind = i;
                    diff = Math.Abs(values[i] - value);
                }
            }
            return ind;
        }

        /// <summary>
        /// Starts with startDigitsCount optional decimals. While the text still ends in '0', one
        /// decimal at a time is added, up to eight: 0.001 with 2 gives "0" under "0.##" and then
        /// "0.001" under "0.###". This uses the current culture.
        /// </summary>
        public static string roundToSignificantString(double value, int startDigitsCount)
        {
            string format = "0." + new string('#', startDigitsCount);
            string res = value.ToString(format);
            if (res.EndsWith("0"))
            {
                for (int i = startDigitsCount; i < 8; ++i)
                {
                    format += "#";
                    res = value.ToString(format);
                    if (!res.EndsWith("0"))
                    {
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Null sorts first. Objects that are not IOrderedObject sort before ordered ones, except
        /// that two plain IObject values compare by name. Ordered objects compare by Order, with
        /// ties broken by natural name order.
        /// </summary>
        public class DefaultOrderedObjectsComparer<T> : IComparer<T>
        {
            public int Compare(T x, T y)
            {
                if (x == null)
                {
                    return -1;
                }
                if (y == null)
                {
                    return 1;
                }
                IOrderedObject xoo = x as IOrderedObject;
                IOrderedObject yoo = y as IOrderedObject;
                if (xoo == null && yoo == null && x is IObject xpo && y is IObject ypo)
                {
                    return _alphanumericStringComparer.Compare(xpo.Name, ypo.Name);
                }
                if (xoo == null)
                {
                    return -1;
                }
                if (yoo == null)
                {
                    return 1;
                }
                int res = xoo.Order.CompareTo(yoo.Order);
                if (res == 0)
                {
                    res = _alphanumericStringComparer.Compare(xoo.Name, yoo.Name);
                }
                return res;
            }

            readonly AlphanumericStringComparer _alphanumericStringComparer = new AlphanumericStringComparer();
        }

        public static bool IsNullable<T>(T obj)
        {
            // A null value can only come from a reference type or Nullable<T>, so it answers true
            // without looking at the type.
            if (obj == null)
            {
                return true;// obj is a reference type, so it can be null
            }
            Type type = typeof(T);
            if (!type.IsValueType)
            {
                return true; // ref-type
            }
            // The answer is based on the static type T, so a Nullable<int> that holds a value
            // still counts as nullable.
            if (Nullable.GetUnderlyingType(type) != null)
            {
                return true; // Nullable<T>
            }
            return false; // value-type
        }

        public static bool EqualsApproximately(this double me, double another)
        {
            // The tolerance is 0.1% of me, so the test depends on argument order: 1000 against
            // 1000.5 passes with epsilon 1. When me is 0, only an exact match passes.
            double epsilon = Math.Abs(me * 0.001);
            return me == another || Math.Abs(me - another) < epsilon;
        }

        public static double InterpolateValue(double x0, double x1, double y0, double y1, double xValue, bool isXLog, bool isYLog)
        {
            // The fraction of the way from x0 to x1 is taken in log10 space when isXLog, and y is
            // interpolated the same way when isYLog. Example: x 1 and 100, log x, xValue 10 give
            // frac 0.5, so linear y 0 and 20 gives 10.
            double frac = isXLog ? (Math.Log10(xValue) - Math.Log10(x0)) / (Math.Log10(x1) - Math.Log10(x0)) : (xValue - x0) / (x1 - x0);
            return isYLog ? Math.Pow(10, Math.Log10(y0) + (Math.Log10(y1) - Math.Log10(y0)) * frac) : y0 + (y1 - y0) * frac;
        }
    }
}
