/*
 * Holds an ordered list of subtitles. It parses SRT-style text into that list, finds the subtitle
 * shown at a given time, and writes the list back out as text. Parsing passes one shared index
 * through ParseAll, ParseSubtitle, ParseLine, ParseTimestampLine and ParseTime, and each of them
 * moves the index past the text it read. If any block fails to parse, the whole parse returns
 * null. Stringify writes each subtitle as a block followed by a blank line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SrtParser
{
    /*
     This class describes the entire package of subtitles that can display at certain time.
     */
    public class SubtitlePackage    
    {
        #region Public exposed interface: properties, constructor, and FindSubtitle method
        public SubtitlePackage()
        {
        }

         public List<Subtitle> Subtitles = new List<Subtitle>();

         /// <summary>
         /// Assumes Subtitles is sorted by StartTime and does not overlap, and treats EndTime as
         /// exclusive. With [1s–3s] and [5s–7s], a time of 4s stops the scan at index 1, and 4s is
         /// at or past the end of entry 0, so the result is null. A time of 6s runs the scan to
         /// index 2 and returns entry 1.
         /// </summary>
         public Subtitle FindSubtitle(TimeSpan time)
         {
             if (this.Subtitles.Count == 0)
                 return null;

             if (time < this.Subtitles[0].StartTime)
                 return null;
                 
             if (time >= this.Subtitles.Last().EndTime)
                 return null;

             // Starts at 1 because the check above already showed that entry 0 starts at or before
             // time.
             int index = 1;
             while (index < Subtitles.Count && Subtitles[index].StartTime <= time)
                 ++index;

             if (time >= Subtitles[index - 1].EndTime)
                 return null;

             return Subtitles[index - 1];
         }
        #endregion
     
        #region Parsing
        private static readonly char[] WHITESPACE = "\t\n\r ".ToCharArray();
        private static readonly char[] TIME_CHARS = ":,0123456789".ToCharArray();

        public static SubtitlePackage Parse(string str)
        {
            int index = 0;
            return ParseAll(str, ref index);
        }

        /// <summary>
        /// Returns true once the index reaches the end, so callers read true as "input exhausted".
        /// </summary>
        private static bool SkipWhitespace(string str, ref int index)
        {
            while (index != str.Length && Array.IndexOf(WHITESPACE, str[index]) != -1) ++index;
            return index == str.Length;
        }

        private static SubtitlePackage ParseAll(string str, ref int index)
        {
            SubtitlePackage result = new SubtitlePackage();
            // Keeps reading blocks until only whitespace is left.
            while (!SkipWhitespace(str, ref index))
            {
                Subtitle subtitle = ParseSubtitle(str, ref index);
                if (subtitle == null) return null;
                result.Subtitles.Add(subtitle);
            }
            return result;
        }

        private static Subtitle ParseSubtitle(string str, ref int index)
        {
            Subtitle result = new Subtitle();
            try
            {
                // A non-numeric first line makes int.Parse throw, which the catch below turns into
                // null.
                result.SequenceNumber = int.Parse(ParseLine(str, ref index));
                if (!ParseTimestampLine(str, ref index, ref result.StartTime, ref result.EndTime)) return null;
                result.Text = ParseLine(str, ref index);
                string line;
                // ParseLine returns "" both for a blank line and at the end of input, so either
                // one ends the text.
                while ((line = ParseLine(str, ref index)).Length > 0)
                    result.Text = result.Text + "\n" + line;
            }
            catch (Exception)
            {
                return null;
            }
            return result;
        }
        /// <summary>
        /// Parse one line from string.
        /// Lines with Windows-style endlines prefixed by '\r' return without '\r'.
        /// </summary>
        /// <param name="str">Input string</param>
        /// <param name="index">Start of line (reference value)</param>
        /// <returns>Line itself</returns>
        private static string ParseLine(string str, ref int index)
        {
            int start = index;
            char last = '\0';
            while (index != str.Length && str[index] != '\n')
            {
                last = str[index];
                ++index;
            }
            // Drops a trailing '\r'. For "ab\r\n", last is '\r', so end excludes it and the result
            // is "ab".
            int end = (last == '\r') ? (index - 1) : (index);
            // Steps past the '\n' so the next call starts on the following line. At the end of
            // input the index stays put.
            if (index != str.Length)
                index++;
            return str.Substring(start, end - start);
        }
        private static bool ParseTimestampLine(string str, ref int index, ref TimeSpan startTime, ref TimeSpan endTime)
        {
            if (SkipWhitespace(str, ref index)) return false;
            startTime = ParseTime(str, ref index);
            if (SkipWhitespace(str, ref index))return false;
            // Substring throws if fewer than three characters remain. ParseSubtitle's catch turns
            // that into null.
            if (str.Substring(index, 3) != "-->") return false;
            index += 3;
            if (SkipWhitespace(str, ref index)) return false;
            endTime = ParseTime(str, ref index);
            // Discards whatever follows the end time on this line.
            ParseLine(str, ref index);
            return true;
        }
        private static TimeSpan ParseTime(string str, ref int index)
        {
            int start = index;
            while (index != str.Length && Array.IndexOf(TIME_CHARS, str[index]) != -1) ++index;
            // Turns "00:01:02,500" into "00:01:02.500", which TimeSpan.Parse reads as 1 minute 2.5
            // seconds.
            string timeStr = str.Substring(start, index - start).Replace(',', '.');
            // Changes the calling thread's culture, and that change is still in effect after the
            // parse returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            return TimeSpan.Parse(timeStr);
        }
        #endregion

        #region Serialization
        public static string Stringify(SubtitlePackage package)
        {
            StringBuilder result = new StringBuilder();
            StringifyAll(result, package);
            return result.ToString();
        }

        private static void StringifyAll(StringBuilder stringBuilder, SubtitlePackage package)
        {
            foreach (var s in package.Subtitles)
            {
                stringBuilder.Append(s.SequenceNumber.ToString());
                stringBuilder.Append("\n");
                // Uses the Hours component (0–23), so whole days in a TimeSpan are not written.
                stringBuilder.AppendFormat("{0}:{1}:{2},{3}", s.StartTime.Hours.ToString("D2"), s.StartTime.Minutes.ToString("D2"), s.StartTime.Seconds.ToString("D2"), s.StartTime.Milliseconds.ToString("D3"));
                stringBuilder.Append(" --> ");
                stringBuilder.AppendFormat("{0}:{1}:{2},{3}\n", s.EndTime.Hours.ToString("D2"), s.EndTime.Minutes.ToString("D2"), s.EndTime.Seconds.ToString("D2"), s.EndTime.Milliseconds.ToString("D3"));
                stringBuilder.Append(s.Text);
                // The blank line ends the block, matching the empty line that ParseSubtitle treats
                // as the end of the text.
                stringBuilder.Append("\n\n");
            }
        }
        #endregion
    }
}
