/*
 * Runs the collector executable with "&"-separated fields, then reads the stored row back through
 * the mysql command-line client and checks each column. Run starts a process, reads its standard
 * output, and fails the test unless the process ends within a minute with exit code zero.
 * RunCollector and Query are thin wrappers over Run. RowWithAppName looks a row up by a fresh GUID
 * marker, so rows left by earlier runs cannot match.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the built DataCollector.exe under Mono, as 002_Elrevan starts it, and reads
    /// swanalytics.swAnalyticsTable back through the mysql client as root. Needs the README's
    /// setup: MariaDB with swanalytics.sql loaded, analytics.example at this machine, a display.
    /// </summary>
    public class DataCollectorTests
    {
        private static string Run(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process p = Process.Start(info))
            {
                // Standard output is read to the end before waiting, so the child cannot block on
                // a full output pipe while the test waits for it to exit.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), file + " did not end");
                Assert.True(p.ExitCode == 0, file + " " + arguments + ": " + p.StandardError.ReadToEnd());
                return output;
            }
        }

        private static void RunCollector(string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataCollector.exe");
            Run("mono", "\"" + exe + "\" " + arguments);
        }

        private static string Query(string sql)
        {
            // -N drops the header line and -B prints tab-separated rows, so a single row comes
            // back as one line that RowWithAppName can split on tabs; TrimEnd removes the final
            // newline.
            return Run("mysql", "-N -B -e \"" + sql + "\" swanalytics").TrimEnd('\n');
        }

        private static string[] RowWithAppName(string appName)
        {
            string row = Query("SELECT WindowsVersion, AppName, AppVersion, Function, AdditionalData, LicenseType " +
                               "FROM swAnalyticsTable WHERE AppName = '" + appName + "'");
            // An empty result means no row carries this AppName.
            Assert.NotEqual("", row);
            return row.Split('\t');
        }

        [Fact]
        public void SendsOneRowWithTheFiveFields()
        {
            // The "N" format gives 32 hex digits with no dashes, so AppName is unique per run.
            string marker = "App " + Guid.NewGuid().ToString("N");
            // Unquoted, as DriverMainClass.SendDataToSqlServer passes it: MainForm joins the words.
            RunCollector("&" + marker + "&Start mode - online&Data&1.0.0.0&Pro");

            string[] row = RowWithAppName(marker);
            Assert.Equal(new[] { "Else", marker, "1.0.0.0", "Start mode - online", "Data", "Pro " }, row);
        }

        [Fact]
        public void FewerFieldsLeaveTheRestEmpty()
        {
            string marker = "App" + Guid.NewGuid().ToString("N");
            RunCollector("&" + marker + "&Fn");

            string[] row = RowWithAppName(marker);
            // With only two fields sent, AppVersion, AdditionalData and LicenseType are stored as
            // "". Function is the last field sent here, so it carries the trailing space.
            Assert.Equal(new[] { "Else", marker, "", "Fn ", "", "" }, row);
        }

        [Fact]
        public void NoFieldsSendNothing()
        {
            // The count is compared as text before and after. Both runs must still exit with code
            // zero, yet add no row.
            string before = Query("SELECT COUNT(*) FROM swAnalyticsTable");
            RunCollector("");
            RunCollector("NoAmpersand");
            Assert.Equal(before, Query("SELECT COUNT(*) FROM swAnalyticsTable"));
        }
    }
}
