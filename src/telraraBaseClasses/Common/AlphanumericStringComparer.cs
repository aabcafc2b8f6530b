/*
 * Sorts strings in natural order by cutting each into alternating runs of digits and non-digits
 * and comparing the runs pairwise from the left. Digit runs compare by numeric value and other
 * runs compare as text, so "file9" sorts before "file10". Each token records where it starts, so
 * GetNextToken can continue from the previous one.
 */
using System.Collections.Generic;

namespace telrara.Common
{
    public class AlphanumericStringComparer : IComparer<string>
    {
        public int Compare(string a, string b)
        {
            if (a == b)
            {
                return 0;
            }
            // Null or empty sorts first; because a is checked before b, a null against an empty
            // string returns -1 in either order.
            if (string.IsNullOrEmpty(a))
            {
                return -1;
            }
            if (string.IsNullOrEmpty(b))
            {
                return 1;
            }
            SymbolsToken tokenX = this.GetNextToken(a);
            SymbolsToken tokenY = this.GetNextToken(b);
            int result = tokenX.CompareTo(tokenY);
            while (result == 0)
            {
                tokenX = this.GetNextToken(a, tokenX);
                if (tokenX == null)
                {
                    // Both strings ran out with all runs equal, e.g. "a01" and "a1": ordinal
                    // comparison then decides, putting "a01" first. If only a ran out, a sorts
                    // first.
                    return this.GetNextToken(b, tokenY) == null ? string.CompareOrdinal(a, b) : -1;
                }
                tokenY = this.GetNextToken(b, tokenY);
                if (tokenY == null)
                {
                    return 1;
                }
                result = tokenX.CompareTo(tokenY);
            }
            return result;
        }

        private SymbolsToken GetNextToken(string str, SymbolsToken prevToken = null)
        {
            // The next run starts just past the previous token; null at the end stops the walk in
            // Compare.
            int startOfChunk = prevToken == null ? 0 : prevToken.FirstIndex + prevToken.Length;
            if (startOfChunk == str.Length)
            {
                return null;
            }
            bool isDigit = char.IsDigit(str[startOfChunk]);
            int i = startOfChunk + 1;
            while (i < str.Length && char.IsDigit(str[i]).Equals(isDigit))
            {
                i++;
            }
            string chunk = str.Substring(startOfChunk, i - startOfChunk);
            SymbolsToken token;
            if (!isDigit)
            {
                token = new SymbolsToken();
            }
            else
            {
                token = new DigitsToken();
            }
            token.FirstIndex = startOfChunk;
            token.Length = i - startOfChunk;
            token.Content = chunk;
            return token;
        }

        private class SymbolsToken
        {
            public int FirstIndex { get; set; }

            public int Length { get; set; }

            public string Content;

            public virtual int CompareTo(SymbolsToken other)
            {
                // Text runs use culture-sensitive string.CompareTo; a digit run facing a text run
                // also lands here.
                return this.Content.CompareTo(other.Content);
            }
        }

        private class DigitsToken : SymbolsToken
        {
            public override int CompareTo(SymbolsToken other)
            {
                if (other is DigitsToken otherDigits)
                {
                    // With leading zeros dropped, a longer run is a larger number ("10" beats "9"
                    // on length), and equal lengths compare digit by digit without parsing, so
                    // long runs cannot overflow.
                    string x = this.Content.TrimStart('0');
                    string y = otherDigits.Content.TrimStart('0');
                    if (x.Length != y.Length)
                    {
                        return x.Length.CompareTo(y.Length);
                    }
                    return string.CompareOrdinal(x, y);
                }
                return base.CompareTo(other);
            }
        }
    }
}
