/*
 * Starts a Python script from the stubs folder for one test and reads the first line it prints as
 * the port name. The rest of its output is drained on a background thread so the script never
 * blocks on a full pipe. Dispose sends SIGTERM through kill, waits five seconds, and then kills
 * the process outright.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace configuration_monitoring.tests
{
    /// <summary>A device stand-in of stubs/ run for one test; port is the name it printed.</summary>
    sealed class standin : IDisposable
    {
        readonly Process process;
        public readonly string port;

        public standin(string script, string arguments = "")
        {
            string path = Path.Combine(test_folder.application_folder, "stubs", script);
            // -u turns off Python's output buffering, so the port line arrives as soon as it is
            // printed.
            ProcessStartInfo info = new ProcessStartInfo("python3", "-u \"" + path + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            port = process.StandardOutput.ReadLine();
            new System.Threading.Thread(delegate () { process.StandardOutput.ReadToEnd(); }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                Process.Start("kill", "-TERM " + process.Id).WaitForExit();
                if (!process.WaitForExit(5000))
                    process.Kill();
            }
        }
    }
}
