/*
 * Appends one comma-separated access-log line for each written entry to the file at FilePath.
 * Context.Initialize sets FilePath next to the executable, so it must run before any write. An
 * Entry's text is fixed when SetProperty runs, not when it is written.
 */
using System;
using System.Globalization;
using System.IO;
using OctpassInputIgnore.Enum;

namespace OctpassInputIgnore.Misc
{
    /// <summary>
    /// アクセスログ（実行ファイルと同じ場所、同じ名前の .csv）
    /// </summary>
    public static class CSV
    {
        public class Entry
        {
            private readonly string machineName;
            private string line;

            public Entry( string machineName )
            {
                this.machineName = machineName;
            }

            public void SetProperty( UserTable.Entry user, InputMonitoringState state )
            {
                // The time uses the invariant culture, so the slashes and colons stay fixed
                // whatever the machine's locale; the state is written by its enum name.
                line = string.Join( ",", DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture ), machineName, user.DomainName, user.UserName, user.CardId, state );
            }

            public override string ToString( )
            {
                // This is null until SetProperty runs, and in that case WriteLine appends an empty
                // line.
                return line;
            }
        }

        public static string FilePath { get; set; }

        public static void WriteLine( Entry entry )
        {
            // AppendAllText creates the file if it does not exist yet.
            File.AppendAllText( FilePath, entry + Environment.NewLine );
        }
    }
}
