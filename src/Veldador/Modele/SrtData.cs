/*
 * Parses SubRip-style subtitle text into entries. Each entry is a numeric id line, a "start -->
 * end" time line, and one or two text lines. Lines that do not fit this pattern are skipped, and
 * scanning continues with the next line. ToString writes the entries back out in a similar layout.
 */
using System;
using System.Collections.Generic;
using IXMETEC.Tools;
using UnityEngine;

namespace Veldador.Modele
{
    public class SrtData
    {
        private static readonly char[] NewLineSplitter = new char[] { '\n' };
        private static readonly string[] TimeSeparator = new string[] { "-->" };

        public List<SubtitleEntry> Entries = new List<SubtitleEntry>();

        public static SrtData Parse(string rawSrt)
        {
            // Blank input gives null, not an empty SrtData.
            if (string.IsNullOrWhiteSpace(rawSrt))
                return null;
            SrtData srt = new SrtData();
            srt.Entries = new List<SubtitleEntry>();
            string[] data = rawSrt.Split(NewLineSplitter);
            for (int i = 0; i < data.Length; i++)
            {
                // Id and time lines go through NormalizeStringForComparison before parsing, while
                // text lines are stored as read. The i + 1 check keeps the next read inside the
                // array.
                data[i] = IXMETEC.Tools.Utilities.NormalizeStringForComparison(data[i]);
                // A file may end after an id or a time line, with no line left to read.
                if (int.TryParse(data[i], out int id) && i + 1 < data.Length)
                {
                    // data[i] is the id.
                    i++;
                    data[i] = IXMETEC.Tools.Utilities.NormalizeStringForComparison(data[i]);
                    if (data[i].Contains("-->"))
                    {
                        // Commas become dots, so "00:01:02,500" turns into "00:01:02.500", which
                        // TimeSpan.TryParse reads as 1 minute 2.5 seconds. The line is then split
                        // on "-->" and must yield exactly two parsable halves.
                        data[i] = data[i].Replace(",", ".");
                        string[] time = data[i].Split(TimeSeparator, StringSplitOptions.None);
                        if (time.Length == 2 && TimeSpan.TryParse(time[0], out TimeSpan start)
                            && TimeSpan.TryParse(time[1], out TimeSpan end) && i + 1 < data.Length)
                        {
                            // data[i] is time description.
                            i++;
                            // A blank text line drops the entry, and scanning resumes after it.
                            if (!string.IsNullOrWhiteSpace(data[i]))
                            {
                                SubtitleEntry entry = new SubtitleEntry();
                                entry.SequenceId = id;
                                entry.StartTime = start;
                                entry.EndTime = end;
                                entry.Text = data[i];
                                // At most two text lines are joined. A third line is scanned as if
                                // it started a new entry.
                                if (i + 1 < data.Length && !string.IsNullOrWhiteSpace(data[i + 1]))
                                {
                                    // This entry have two lines !
                                    i++;
                                    entry.Text += "\n" + data[i];
                                }
                                srt.Entries.Add(entry);
                            }
                        }
                    }
                }
            }
            return srt;
        }

        /// <summary>
        /// Separates entries with a blank line.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            for (int i = 0; i < this.Entries.Count; i++)
                str += this.Entries[i] + "\n\n";
            return str;
        }

        public class SubtitleEntry
        {
            public int SequenceId;
            public TimeSpan StartTime;
            public TimeSpan EndTime;
            public string Text;

            /// <summary>
            /// The times use TimeSpan's default format, for example 00:01:02.5000000.
            /// </summary>
            public override string ToString()
            {
                return SequenceId + "\n" + StartTime + " --> " + EndTime + "\n" + Text;
            }
        }
    }
}
