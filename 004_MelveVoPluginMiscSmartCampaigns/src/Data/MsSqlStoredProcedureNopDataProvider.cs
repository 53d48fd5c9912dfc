/*
 * Extends the SQL Server data provider so that a whole T-SQL script can be run. The script is
 * split into batches on GO separator lines, and a batch is repeated when its GO carries a count.
 * The batches then run in order over one data connection. Splitting is needed because GO is a
 * client-side batch separator, not a statement the server accepts.
 */
using LinqToDB;
using LinqToDB.Data;
using Nop.Data;
using Nop.Data.DataProviders;
using Nop.Data.Migrations;
using Nop.Services.ScheduleTasks;
using System.Threading.Tasks;


namespace MelveVo.Plugin.Misc.SmartCampaigns.Data
{
    /// <summary>
    /// Represents the Microsoft SQL Server NOP data provider with stored procedure support
    /// </summary>
    public class MsSqlStoredProcedureNopDataProvider : MsSqlNopDataProvider
    {
        private static System.Collections.Generic.IList<string> GetCommandsFromScript(string sql)
        {
            var commands = new System.Collections.Generic.List<string>();

            // Removes everything from any "--" to the end of its line first, so that a GO inside a
            // comment is not taken as a separator.
            sql = System.Text.RegularExpressions.Regex.Replace(sql, @"--.*", string.Empty);
            // The pattern has a capture group, so Split also returns each separator as its own
            // element. For example, "SELECT 1\nGO 3\nSELECT 2" becomes ["SELECT 1\n", "GO 3",
            // "SELECT 2"].
            var batches = System.Text.RegularExpressions.Regex.Split(sql, @"^\s*(GO[ \t]+[0-9]+|GO)(?:\s+|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);
            for (var i = 0; i < batches.Length; i++)
            {
                //skip batches with no sql statement
                if (string.IsNullOrWhiteSpace(batches[i]) || batches[i].StartsWith("GO", System.StringComparison.OrdinalIgnoreCase))
                    continue;

                // A batch with no counted GO after it runs once.
                var count = 1;
                // When the next element starts with GO, it is the separator that ended this batch.
                if (i != batches.Length - 1 && batches[i + 1].StartsWith("GO", System.StringComparison.OrdinalIgnoreCase))
                {
                    var match = System.Text.RegularExpressions.Regex.Match(batches[i + 1], "([0-9]+)");
                    // For "GO 3" this gives 3. "GO 0" gives 0, which adds an empty command. A
                    // number too large for int makes int.Parse throw.
                    if (match.Success) count = int.Parse(match.Value);
                }

                var builder = new System.Text.StringBuilder();
                // The batch text is repeated count times inside one command, rather than sent as
                // several commands.
                for (var j = 0; j < count; j++)
                {
                    builder.Append(batches[i]);
                    // Only the final element, which has no separator after it, gets a line break
                    // after each copy.
                    if (i == batches.Length - 1)
                        builder.AppendLine();
                }
                commands.Add(builder.ToString());
            }
            return commands;
        }


        /// <summary>
        /// Execute commands from a file with SQL script using data provider
        /// </summary>
        /// <param name="sql">SQL script</param>
        public async Task ExecuteSqlScriptAsync(string sql)
        {
            var sqlCommands = GetCommandsFromScript(sql);

            // The connection is disposed when the method ends, including when a command throws.
            // Commands after a failing one do not run.
            using var currentConnection = CreateDataConnection();

            // Each batch is awaited before the next one starts, so the script's order is kept.
            foreach (var command in sqlCommands)
                await currentConnection.ExecuteAsync(command);

        }
    }
}
