using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NorbeRa.Helpers {
    public static class StringHelpers {
        /// <summary>
        ///     Removes the diacritics from this string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>The string with diacritics removed.</returns>
        public static string RemoveDiacritics(this string input) {
            return input.RemoveDiacritics(false, false);
        }

        /// <summary>
        ///     Removes the diacritics from this string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="toLower">True to force the cleaned output to lower case</param>
        /// <param name="toUpper">True to force the cleaned output to upper case</param>
        /// <returns>The string with diacritics removed.</returns>
        public static string RemoveDiacritics(this string input, bool toLower, bool toUpper) {
            // Decomposing to FormD splits an accented letter into its base letter plus combining
            // marks. Dropping the NonSpacingMark characters then keeps only the base, so "é" (e +
            // U+0301) becomes "e".
            var stFormD = input.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();

            for (var ich = 0; ich < stFormD.Length; ich++) {
                if (CharUnicodeInfo.GetUnicodeCategory(stFormD[ich]) != UnicodeCategory.NonSpacingMark) {
                    sb.Append(stFormD[ich]);
                }
            }

            // Recompose so any combining sequences that are left go back to their precomposed
            // form.
            var output = sb.ToString().Normalize(NormalizationForm.FormC);

            // If both flags are true, toLower wins. ToLower and ToUpper use the current culture.
            if (toLower) {
                output = output.ToLower();
            } else if (toUpper) {
                output = output.ToUpper();
            }

            return output;
        }

        /// <summary>
        ///     Determines if the supplied string input contains a valid signed integer
        ///     that terminates the string input.
        /// </summary>
        /// <param name="input">String value to search for a signed integer within</param>
        /// <param name="number">Integer value (if the method results in true) that was embedded within the supplied string</param>
        /// <returns>True if the supplied string input contains an integer embedded within it</returns>
        public static bool EndsWithNumber(this string input, out int number) {
            number = 0;

            if (string.IsNullOrEmpty(input)) {
                return false;
            }

            // Trailing whitespace is ignored, so "abc 12 " ends with 12.
            input = input.Trim();

            // The number must end with one or more digits
            if (!Char.IsDigit(input[input.Length - 1])) {
                return false;
            }

            try {
                int loop = 0;

                int endLoop = input.Length - 1;

                // Digits are read right to left, and loop is the power of ten for each one. For
                // "ab-42": 2*1 + 4*10 = 42.
                while ((endLoop >= 0) && Char.IsDigit(input[endLoop])) {
                    // In a checked context, both the addition and the double-to-int cast throw
                    // OverflowException. The catch below turns that into a false result.
                    number = checked(number + (input[endLoop] - '0') * (int) Math.Pow(10, loop));
                    endLoop--;
                    loop++;
                }

                // Only a '-' directly before the digits negates the value, so "ab-42" gives -42.
                // Any other leading text still returns true.
                if ((endLoop >= 0) && (input[endLoop] == '-')) {
                    number = -number;
                }

                return true;
            } catch (OverflowException) {
                return false;
            }
        }

        /// <summary>
        /// Strips C0 control characters except tab, LF and CR, plus U+FEFF and U+FFFE. Null is
        /// returned as null.
        /// </summary>
        public static string CleanupString(this string value) {
            return value == null
                       ? value
                       : Regex.Replace(value, @"[\u0000-\u0008\u000B\u000C\u000E-\u001F\uFEFF\uFFFE]", "");
        }
    }
}
