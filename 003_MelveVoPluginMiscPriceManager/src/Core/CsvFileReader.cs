/*
 * Reads a CSV stream one line at a time into a reusable CsvRow, splitting on commas and handling
 * double-quoted fields. ReadRow fills the given row in place, overwriting existing entries and
 * trimming extras, so one CsvRow can be reused across every call until it returns false at end of
 * stream.
 */
using System.IO;

namespace MelveVo.Plugin.Misc.PriceManager.Core
{
    public class CsvFileReader : StreamReader
    {
        public CsvFileReader(Stream stream) : base(stream)
        {
        }

        public CsvFileReader(string filename) : base(filename)
        {
        }

        /// <summary>
        /// Returns false at end of stream; otherwise parses the next non-blank line. Example: the
        /// line a,"b""c", gives three fields: a, b"c and an empty last field.
        /// </summary>
        public bool ReadRow(CsvRow row)
        {
            row.LineText = ReadLine();
            if (row.LineText == null) return false;

            // Blank lines are skipped rather than returned as empty rows.
            while (row.LineText.Length == 0)
            {
                row.LineText = ReadLine();
                if (row.LineText == null) return false;
            }

            if (string.IsNullOrEmpty(row.LineText))
                return false;


            var pos = 0;
            var rows = 0;

            while (pos < row.LineText.Length)
            {
                string value;
                // A quoted field runs until a quote that is not followed by another quote; a
                // doubled quote stands for one literal quote.
                if (row.LineText[pos] == '"')
                {
                    pos++;

                    var start = pos;
                    while (pos < row.LineText.Length)
                    {
                        if (row.LineText[pos] == '"')
                        {
                            pos++;

                            if (pos >= row.LineText.Length || row.LineText[pos] != '"')
                            {
                                // Steps back onto the closing quote so the Substring below
                                // excludes it.
                                pos--;
                                break;
                            }
                        }
                        pos++;
                    }
                    value = row.LineText.Substring(start, pos - start);
                    value = value.Replace("\"\"", "\"");
                }
                else
                {
                    var start = pos;
                    while (pos < row.LineText.Length && row.LineText[pos] != ',')
                        pos++;
                    value = row.LineText.Substring(start, pos - start);
                }

                // Overwrites entries left from a previous call before adding new ones, so a reused
                // row gets no stale values.
                if (rows < row.Count)
                    row[rows] = value;
                else
                    row.Add(value);
                rows++;

                // Skips anything between a closing quote and the next comma, then steps past the
                // comma.
                while (pos < row.LineText.Length && row.LineText[pos] != ',')
                    pos++;
                if (pos < row.LineText.Length)
                    pos++;
            }
            //a line ending with the separator has an empty last field
            if (row.LineText[row.LineText.Length - 1] == ',')
            {
                if (rows < row.Count)
                    row[rows] = "";
                else
                    row.Add("");
                rows++;
            }
            // Drops fields left over from a longer previous line.
            while (row.Count > rows)
                row.RemoveAt(rows);

            return (row.Count > 0);
        }
    }
}
