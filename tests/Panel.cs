/*
 * Starts the panel's start.sh script in its own process group, tied to /dev/ttyUSB<n>, and gives
 * the test the files the script writes. The constructor waits until the script has created the
 * device path and its marker file. Frames reads back what the script logged. Dispose stops the
 * whole group and removes both temporary files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Suite.Tests
{
    /// <summary>The panel stand-in (stubs/panel/start.sh) on /dev/ttyUSB&lt;n&gt; for one test.</summary>
    sealed class Panel : IDisposable
    {
        public readonly string Port;
        /// <summary>
        /// GetTempFileName creates these files. Received is deleted again before the script starts
        /// and is passed to it as --out.
        /// </summary>
        public readonly string Received = Path.GetTempFileName();
        public readonly string Log = Path.GetTempFileName();
        readonly Process process;

        public Panel(int n, string options = "")
        {
            Port = "/dev/ttyUSB" + n;
            // The script sits four directories above the test base directory, so moving the build
            // output breaks this path.
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/panel/start.sh"));
            File.Delete(Received);
            // With UseShellExecute false, setsid is run directly, and process.Id is the id Dispose
            // uses for the group.
            process = Process.Start(new ProcessStartInfo("setsid", $"bash {script} {n} --out {Received} --log {Log} {options}") { UseShellExecute = false });
            // Polls every 50 ms, at most 100 times (about 5 s), until both the device path and
            // /tmp/panel-ttyUSB<n> exist. It then waits a further 300 ms either way.
            for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists("/tmp/panel-ttyUSB" + n)); i++) Thread.Sleep(50);
            Thread.Sleep(300);
        }

        /// <summary>
        /// Text of the --log file. Tests compare it with each received frame as a hex line ending
        /// in a newline.
        /// </summary>
        public string Frames => File.ReadAllText(Log);

        public void Dispose()
        {
            // setsid made the script the leader of its own process group: stop the whole group.
            Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
            // Waits up to 3000 ms for the script to exit before its files are deleted.
            process.WaitForExit(3000);
            File.Delete(Received);
            File.Delete(Log);
        }
    }
}
