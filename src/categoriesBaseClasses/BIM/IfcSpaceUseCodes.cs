/*
 * Decides whether an IFC space-use code belongs to the non-categorized group by checking two
 * prefix lists. A match in CategorizedExceptions wins and gives false; otherwise any match in
 * NonCategorized gives true. The input and every list entry are normalized before comparison, and
 * a prefix matches only whole space-separated segments, so longer codes inherit the status of
 * their listed parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace categories.BIM
{
    public static class IfcSpaceUseCodes
    {
        /// <summary>РќРµ РєР°С‚РµРіРѕСЂРёСЂСѓРµС‚СЃСЏ</summary>
        public static readonly List<string> NonCategorized = new List<string>
        {
            "ПЗ 01","ПЗ 02","ПЗ 03","ПЗ 04","ПЗ 05","ПЗ 06","ПЗ 07","ПЗ 08","ПЗ 09",
            "ПЗ 12","ПЗ 13","ПЗ 14","ПЗ 15","ПЗ 16","ПЗ 17","ПЗ 19","ПЗ 20","ПЗ 23","ПЗ 30",
            "ПЗ 31 01","ПЗ 31 02 01","ПЗ 31 03 01","ПЗ 31 03 02","ПЗ 31 04 01","ПЗ 31 04 02",
            "ПЗ 31 06","ПЗ 31 07","ПЗ 31 08 01","ПЗ 31 08 02","ПЗ 31 08 05",
            "ПЗ 31 10 12","ПЗ 31 10 13","ПЗ 31 10 16","ПЗ 31 10 17","ПЗ 31 10 18",
            "ПЗ 31 10 19","ПЗ 31 10 20","ПЗ 31 10 21","ПЗ 31 10 22","ПЗ 31 10 23",
            "ПЗ 31 10 24","ПЗ 31 10 25","ПЗ 31 10 26",
            "ПЗ 31 12 04","ПЗ 31 12 05","ПЗ 31 12 06","ПЗ 31 12 07","ПЗ 31 12 08",
            "ПЗ 31 12 09","ПЗ 31 14","ПЗ 31 15 16","ПЗ 31 15 20","ПЗ 31 17","ПЗ 32","ПЗ 33"
        };

        /// <summary>РЎСЂРµРґРё РЅРµ РєР°С‚РµРіРѕСЂРёСЂСѓРµРјС‹С… РµСЃС‚СЊ РёСЃРєР»СЋС‡РµРЅРёСЏ</summary>
        public static readonly List<string> CategorizedExceptions = new List<string>
        {
            "ПЗ 31 06 23","ПЗ 31 06 37","ПЗ 31 06 38","ПЗ 31 07 06","ПЗ 31 07 07","ПЗ 31 07 18",
            "ПЗ 32 15 12","ПЗ 33 10 06","ПЗ 33 10 07","ПЗ 33 12 03",
            "ПЗ 33 14 04","ПЗ 33 14 05","ПЗ 33 14 06",
            "ПЗ 33 16 04","ПЗ 33 16 05","ПЗ 33 17 14",
            "ПЗ 33 18 02","ПЗ 33 18 03","ПЗ 33 18 06","ПЗ 33 18 09","ПЗ 33 18 10",
            "ПЗ 33 18 12","ПЗ 33 18 13","ПЗ 33 18 15","ПЗ 33 18 19",
            "ПЗ 33 19 01","ПЗ 33 28 07","ПЗ 33 28 08",
            "ПЗ 33 31 01","ПЗ 33 31 02","ПЗ 33 31 03","ПЗ 33 31 04","ПЗ 33 31 05",
            "ПЗ 33 31 06","ПЗ 33 31 07","ПЗ 33 31 08","ПЗ 33 31 12","ПЗ 33 31 14",
            "ПЗ 33 31 16","ПЗ 33 31 17","ПЗ 33 32 01","ПЗ 33 32 02","ПЗ 33 32 03",
            "ПЗ 33 32 04","ПЗ 33 32 05"
        };

        public static bool IsNonCategorized(string spaceUseCode)
        {
            // Null, empty or blank codes count as categorizable.
            if (string.IsNullOrWhiteSpace(spaceUseCode)) return false;

            var code = Normalize(spaceUseCode);

            // Exceptions are checked first: "ПЗ 31 06 23" gives false even though "ПЗ 31 06" is in
            // NonCategorized, while "ПЗ 31 06 01" gives true. List entries are normalized again on
            // every call.
            if (CategorizedExceptions.Any(prefix => MatchesPrefix(code, Normalize(prefix)))) return false;

            return NonCategorized.Any(prefix => MatchesPrefix(code, Normalize(prefix)));
        }

        private static bool MatchesPrefix(string code, string prefix)
        {
            // Case-insensitive comparison under the invariant culture.
            if (!code.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)) return false;

            // The prefix must end at a segment boundary: "ПЗ 01" matches "ПЗ 01" and "ПЗ 01 05"
            // but not "ПЗ 012".
            return code.Length == prefix.Length || code[prefix.Length] == ' ';
        }

        private static string Normalize(string s)
        {
            // Trims and collapses any whitespace run, tabs included, to one space, so "ПЗ  01"
            // equals "ПЗ 01".
            s = Regex.Replace(s.Trim(), @"\s+", " ");
            // A leading "П3" written with the digit 3 instead of the letter З becomes "ПЗ", so "П3
            // 01" normalizes to "ПЗ 01".
            if (s.StartsWith("П3 ", StringComparison.InvariantCultureIgnoreCase))
                s = "ПЗ" + s.Substring(2);
            return s;
        }
    }
}
