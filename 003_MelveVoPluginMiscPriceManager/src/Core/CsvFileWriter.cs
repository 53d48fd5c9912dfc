/*
 * Writes CsvRow objects as comma-separated lines, quoting fields where needed, so that
 * CsvFileReader can read them back.
 */
using System.IO;
using System.Text;

namespace MelveVo.Plugin.Misc.PriceManager.Core
{
    public class CsvFileWriter : StreamWriter
    {
        /// <summary>
        /// Unlike the filename overload, this writes with Encoding.UTF8, which puts a byte order
        /// mark at the start.
        /// </summary>
        public CsvFileWriter(Stream stream)
            : base(stream, Encoding.UTF8)
        {
        }

        public CsvFileWriter(string filename) : base(filename)
        {
        }

        public void WriteRow(CsvRow row)
        {
            var builder = new StringBuilder();
            var first = true;
            foreach (var value in row)
            {
                if (!first)
                    builder.Append(',');
                try
                {
                    // Only a field holding a quote or comma is wrapped in quotes, with its inner
                    // quotes doubled. For example, say "hi" becomes "say ""hi""".
                    if (!string.IsNullOrEmpty(value) && value.IndexOfAny(new[] {'"', ','}) != -1)
                        builder.AppendFormat(@"""{0}""", value.Replace("\"", "\"\""));
                    else
                        builder.Append(value);
                }
                catch
                {
                    builder.Append(value);
                }

                first = false;
            }
            // Keeps the written text on the row, as ReadRow does for text it reads.
            row.LineText = builder.ToString();
            WriteLine(row.LineText);
        }
    }
}
