/*
 * Runs install_host.exe as its own process against an application folder and checks what the
 * install leaves behind: event log entries, copied driver .inf files and a log folder.
 * MONO_EVENTLOG_TYPE sends event log entries to files under the work folder, which install_into
 * then reads back as one text. SETUPAPI_INF_DIR is set to a work subfolder, where the test looks
 * for the copied oem*.inf files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace configuration_monitoring.tests
{
    public class install_tests
    {
        /// <summary>Runs the example install host as an install tool would, with the event log as files.</summary>
        static string install_into(string location, string work)
        {
            string exe = Path.Combine(test_folder.application_folder, "install_host.exe");
            // Under Mono, the exe path is passed to mono as its first argument; otherwise the exe
            // runs directly. The location is quoted so paths with spaces survive.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "\"" + location + "\"");
            info.UseShellExecute = false;
            info.WorkingDirectory = work;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(work, "events");
            info.EnvironmentVariables["SETUPAPI_INF_DIR"] = Path.Combine(work, "inf");
            using (Process host = Process.Start(info))
            {
                // Waits up to a minute and requires exit code 0, even for the install that fails
                // in the second half of the test.
                host.WaitForExit(60000);
                Assert.Equal(0, host.ExitCode);
            }
            // Every .log file under events, in any subfolder, is joined into one string for the
            // text checks.
            return string.Join("\n", Directory.GetFiles(Path.Combine(work, "events"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        [Fact]
        public void the_install_copies_the_drivers_logs_the_result_and_makes_the_log_folder()
        {
            string work = test_folder.make();
            string location = Path.Combine(work, "app");
            Directory.CreateDirectory(location);
            foreach (string inf in new[] { "ftdibus.inf", "ftdiport.inf" })
                File.Copy(Path.Combine(test_folder.application_folder, "stubs", inf), Path.Combine(location, inf));

            string events = install_into(location, work);
            Assert.Contains("Source: bms_config", events);
            // EntryType 4 is EventLogEntryType.Information, and the 1 checked below is Error.
            Assert.Contains("EntryType: 4", events);
            Assert.Contains("result ftdibus =True\r\nresult ftdiport =True", events);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(work, "inf"), "oem*.inf").Length);
            // On Unix, Path.Combine treats c:\BMS\LOG as one relative name, so this finds a folder
            // of that name under the work folder, the install's working directory.
            Assert.True(Directory.Exists(Path.Combine(work, "c:\\BMS\\LOG")));

            string missing = test_folder.make();
            // For a location that does not exist, the ftdibus copy fails and an error entry is
            // logged; ftdiport is never reported.
            events = install_into(Path.Combine(missing, "empty"), missing);
            Assert.Contains("EntryType: 1", events);
            Assert.Contains("result ftdibus =False", events);
            Assert.DoesNotContain("ftdiport", events);
        }
    }
}
