using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using LanmeRo.Localization;
using UnityEngine;

namespace LanmeRo.Misc
{
    /// <summary>
    /// Text helpers for console and string-table texts, which mark values, icons and colours as
    /// "[name:value]", e.g. "[var:PLATFORM]", "[icon:GEN-VALIDATE]", "[C:Ffffe400]".
    /// </summary>
    public static class StringProcessor
    {
        private static readonly Regex Marker = new Regex(@"\[[A-Za-z_]+:[^\]]*\]");

        // Units of getLocalizedDateDifference, largest first: length in minutes, then its string id.
        private static readonly double[] DateUnitMinutes = { 365 * 1440, 30 * 1440, 7 * 1440, 1440, 60, 1 };
        private static readonly int[] DateUnitLocIds = { 13856, 13857, 13858, 13859, 13860, 13861 };

        /// <summary>
        /// Also trims the spaces a marker leaves at either end, so "[icon:X] Send" gives "Send".
        /// </summary>
        public static string removeMarkers(string text)
        {
            return Marker.Replace(text, string.Empty).Trim(' ');
        }

        /// <summary>
        /// Puts each value in place of its "[var:KEY]"; markers without a value are left for
        /// removeMarkers.
        /// </summary>
        public static string formatCustomizableString(string text, Dictionary<string, string> values)
        {
            foreach (KeyValuePair<string, string> value in values)
            {
                text = text.Replace("[var:" + value.Key + "]", value.Value);
            }
            return text;
        }

        /// <summary>
        /// Cuts the text, measured with the style, to fit the width with "..." at its end.
        /// </summary>
        public static string applyEllipsis(string text, GUIStyle style, float width)
        {
            string shown = text;
            for (int length = text.Length; style.CalcSize(new GUIContent(shown)).x > width && length > 0; length--)
            {
                shown = text.Substring(0, length - 1).TrimEnd() + "...";
            }
            return shown;
        }

        /// <summary>
        /// Thousands grouped, e.g. 12345 gives "12,345".
        /// </summary>
        public static string formatScore(int score)
        {
            return score.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The rank with its ordinal suffix from the string table: 1st, 2nd, 3rd, 4th, 11th, 21st...
        /// </summary>
        public static string makeRankString(int rank)
        {
            int lastDigit = rank % 10;
            int suffixId = (rank % 100 / 10 == 1 || lastDigit == 0 || lastDigit > 3) ? 11432 : 11432 + lastDigit;
            return rank + LocalizationManager.Instance.GetLocalizedString(suffixId);
        }

        /// <summary>
        /// One decimal, e.g. 12.345 gives "12.3".
        /// </summary>
        public static string formatCalories(double calories)
        {
            return calories.ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// How long ago the date was, in the largest whole unit from years down to minutes, e.g.
        /// "2 week(s) ago".
        /// </summary>
        public static string getLocalizedDateDifference(DateTime date)
        {
            double minutes = (DateTime.Now - date).TotalMinutes;
            int unit = 0;
            while (unit < DateUnitMinutes.Length - 1 && minutes < DateUnitMinutes[unit])
            {
                unit++;
            }

            string count = ((int)Math.Max(0, minutes / DateUnitMinutes[unit])).ToString();
            return LocalizationManager.Instance.GetLocalizedString(DateUnitLocIds[unit], new Dictionary<string, string> { { "TIME_UNIT", count } });
        }
    }
}
