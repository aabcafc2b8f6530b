/*
 * Formats doubles for display. ToStringScientific writes a mantissa with up to three decimals and
 * a superscript power of ten. ToStringEx applies a fixed-point format, adds decimals for small
 * values, and falls back to scientific form once three decimals are not enough.
 */
using System;
using System.Linq;

namespace telrara.Common
{
    public static class DoubleExtentions
    {
        public static string ToStringScientific(this double me)
        {
            if (double.IsNaN(me)) return "NaN";
            if (double.IsInfinity(me))
                return double.IsPositiveInfinity(me) ? "+∞" : "-∞";
            if (me == 0) return "0";

            // Example: 2500 gives exp 3 and mantissa 2.5, printed as "2.5·10³"; the check below
            // catches a mantissa pushed to 10 by floating-point error.
            int exp = (int)Math.Floor(Math.Log10(Math.Abs(me)));
            double mantissa = me / Math.Pow(10, exp);

            if (Math.Abs(mantissa) >= 10)
            {
                mantissa /= 10;
                exp++;
            }

            string mantissaStr = mantissa.ToString("0.###");

            // Rounding can carry to ten, e.g. 9.9996 prints as "10"; the mantissa is then shifted
            // once more, giving "1·10¹".
            if (double.TryParse(mantissaStr, out double rounded) && Math.Abs(rounded) >= 10)
            {
                mantissa /= 10;
                exp++;
                mantissaStr = mantissa.ToString("0.###");
            }

            if (exp == 0)
                return mantissaStr;

            return mantissaStr + "·10" + CCommonFunctions.StrToSuperScriptIfDigit(exp.ToString());
        }

        public static string ToStringEx(this double value, string format)
        {
            if (value == 0)
            {
                return "0";
            }

            if (format.Contains('e'))
            {
                return value.ToStringScientific();
            }

            double absValue = Math.Abs(value);
            // For "0", values of magnitude 1 or more print as integers; smaller ones switch to
            // "0.#" so they do not collapse to zero.
            if (format.Equals("0"))
            {
                if (absValue >= 1.0) { return value.ToString(format); }
                format = "0.#";
            }

            int idx = format.IndexOf('.');
            if (idx < 0)
            {
                throw new ArgumentException(string.Format(Properties.Resources.ErrorDisplayingNumberInFormat, value, format));
            }

            // Decimals are added while the value is below 10^-decimals. With "0.#", 0.004 gets
            // three decimals and prints "0.004", while 0.0004 still falls short at three and goes
            // scientific as "4·10⁻⁴".
            int digStartCount = format.Length - idx - 1;

            bool needCorrect = false;
            while (absValue < Math.Pow(10, -digStartCount))
            {
                if (digStartCount >= 3) { return value.ToStringScientific(); }
                digStartCount++;
                needCorrect = true;
            }
            if (needCorrect)
            {
                format = "0." + new string(Enumerable.Repeat('#', digStartCount).ToArray());
            }

            return value.ToString(format);
        }
    }
}
