using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace GalvaTia.Tests
{
    /// <summary>
    /// Runs one of the server stand-ins (stubs/As400, stubs/Updates) as its own process, built
    /// beside the tests, so that a test can start, restart and stop it.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        readonly string project;
        readonly string arguments;
        readonly int port;
        Process process;

        public ServerProcess(string project, int port, string arguments)
        {
            this.project = project;
            this.port = port;
            this.arguments = arguments;
        }

        /// <summary>The AS400 stand-in on its two ports, writing into outDir.</summary>
        public static ServerProcess As400(string outDir) => new ServerProcess("As400", 20601, "--out \"" + outDir + "\"");

        /// <summary>The update server stand-in answering from dataFile.</summary>
        public static ServerProcess Updates(string dataFile) => new ServerProcess("Updates", 443, "--data \"" + dataFile + "\"");

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // Walks up from the test binaries until it reaches the folder that holds
                // GalvaTia.sln.
                while (!File.Exists(Path.Combine(dir.FullName, "GalvaTia.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public void Start()
        {
            var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
            var dll = Path.Combine(RepoRoot, "stubs", project, "bin", configuration, "net10.0", project + ".dll");
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            process = Process.Start(info);
            var output = new System.Text.StringBuilder();
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var end = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < end)
            {
                if (process.HasExited)
                    throw new InvalidOperationException(project + " stand-in ended with code " + process.ExitCode + ":\n" + output);
                try
                {
                    // A connection that succeeds means the server is listening. The client is
                    // closed right away and Start returns.
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    // Tries again every 100 ms until the 30 s deadline, and throws if the process
                    // exits in the meantime.
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(project + " stand-in did not start");
        }

        public void Stop()
        {
            if (process == null)
                return;
            if (!process.HasExited)
            {
                process.Kill(true);
                process.WaitForExit();
            }
            process.Dispose();
            // Clearing the field makes a second Stop, or a Dispose after Stop, do nothing.
            process = null;
        }

        /// <summary>Stops the server as Ctrl+Z does: it answers nothing but keeps its state.</summary>
        public void Pause() => Signal("STOP");

        /// <summary>Lets a paused server go on, as fg does.</summary>
        public void Resume() => Signal("CONT");

        void Signal(string name)
        {
            // Runs the kill command with -STOP or -CONT on the server's process id, which needs a
            // platform that has that command.
            using (var kill = Process.Start("kill", "-" + name + " " + process.Id))
                kill.WaitForExit();
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        public void Dispose() => Stop();
    }
}
