/*
 * Reads and writes comma-separated rows, one text line per row. CsvRow carries the field values
 * together with the line text. CsvFileWriter.WriteRowAsync joins the values into a line and quotes
 * them where needed. CsvFileReader.ReadRowAsync splits the next non-blank line back into the same
 * CsvRow. Reading reuses and resizes the row it is given, so one CsvRow can be passed to
 * ReadRowAsync again and again.
 */
using System.Text;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Code;

/// <summary>
/// The field values in column order; LineText is set by both the writer and the reader to the exact
/// line that was written or read.
/// </summary>
public class CsvRow : List<string>
{
    public string LineText
    {
        get; set;
    }
}

public class CsvFileWriter : StreamWriter
{
    /// <summary>
    /// The stream overload sets UTF-8 explicitly; the filename overload keeps StreamWriter's
    /// default encoding.
    /// </summary>
    public CsvFileWriter(Stream stream) : base(stream, Encoding.UTF8)
    {
    }

    public CsvFileWriter(string filename) : base(filename)
    {
    }

    /// <summary>
    /// Builds the whole line before writing it, and records it in row.LineText so the caller can
    /// see exactly what was written.
    /// </summary>
    public async Task WriteRowAsync(CsvRow row)
    {
        StringBuilder builder = new StringBuilder();
        bool firstColumn = true;
        foreach (string value in row)
        {
            if (!firstColumn)
            {
                builder.Append(',');
            }

            try
            {
                // Only values that hold a quote, comma, CR or LF are wrapped in quotes, with inner
                // quotes doubled; for example, say "hi" becomes "say ""hi""". A null or empty
                // value adds nothing between the commas.
                if (!string.IsNullOrEmpty(value) && (value.IndexOfAny(new char[] { '"', ',', '\r', '\n' }) != -1))
                {
                    builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
                }
                else
                {
                    builder.Append(value);
                }
            } catch
            {
                builder.Append(value);
            }
            firstColumn = false;
        }
        row.LineText = builder.ToString();
        await WriteLineAsync(row.LineText);
    }
}

public class CsvFileReader : StreamReader
{
    public CsvFileReader(Stream stream) : base(stream)
    {
    }

    public CsvFileReader(string filename) : base(filename)
    {
    }

    /// <summary>
    /// Returns false at end of stream; otherwise it fills row from one line. Existing entries are
    /// overwritten and surplus ones are removed, so row.Count ends up equal to the number of fields
    /// found.
    /// </summary>
    public async Task<bool> ReadRowAsync(CsvRow row)
    {
        row.LineText = await ReadLineAsync();
        // Blank lines are skipped; hitting end of stream while skipping returns false.
        while (row.LineText == "")
        {
            row.LineText = await ReadLineAsync();
            if (row.LineText == null)
            {
                return false;
            }
        }
        // Catches a null from the very first read, which means the stream was already at its end.
        if (string.IsNullOrEmpty(row.LineText))
        {
            return false;
        }

        int pos = 0;
        int rows = 0;

        while (pos < row.LineText.Length)
        {
            string value;

            // Quoted field. After the opening quote, the scan runs to the first quote that is not
            // followed by a second one. The pos-- leaves pos on that closing quote so the
            // Substring below leaves it out.
            if (row.LineText[pos] == '"')
            {
                pos++;

                int start = pos;
                while (pos < row.LineText.Length)
                {
                    if (row.LineText[pos] == '"')
                    {
                        pos++;
                        // A doubled quote is an escaped quote and the scan goes on past it. A
                        // single quote, or a quote at end of line, closes the field.
                        if (pos >= row.LineText.Length || row.LineText[pos] != '"')
                        {
                            pos--;
                            break;
                        }
                    }
                    pos++;
                }
                value = row.LineText.Substring(start, pos - start);
                // Trace for the line a,"b ""x""", gives the fields a, then b "x", then an empty
                // field added by the trailing-comma check below.
                value = value.Replace("\"\"", "\"");
            }
            else
            {
                int start = pos;
                // Unquoted field: the value runs to the next comma, or to the end of the line when
                // there is none.
                pos = row.LineText.IndexOf(',', start);
                if (pos == -1)
                {
                    pos = row.LineText.Length;
                }
                value = row.LineText.Substring(start, pos - start);
            }

            // The value overwrites an entry left from an earlier read if there is one; otherwise
            // it is appended.
            if (rows < row.Count)
            {
                row[rows] = value;
            }
            else
            {
                row.Add(value);
            }
            rows++;

            // Skips to the next comma, which drops any characters between a closing quote and the
            // comma. The comma itself is then consumed.
            while (pos < row.LineText.Length && row.LineText[pos] != ',')
            {
                pos++;
            }
            if (pos < row.LineText.Length)
            {
                pos++;
            }
        }

        // The main loop stops once pos reaches the end, so a trailing comma would lose its empty
        // last field; this adds it. For example, a, yields the fields a and an empty string.
        if (row.LineText[row.LineText.Length - 1] == ',')
        {
            if (rows < row.Count)
            {
                row[rows] = "";
            }
            else
            {
                row.Add("");
            }
            rows++;
        }

        // Trims leftover entries from a longer earlier row so the row holds only this line's
        // fields.
        while (row.Count > rows)
        {
            row.RemoveAt(rows);
        }

        return (row.Count > 0);
    }
}
