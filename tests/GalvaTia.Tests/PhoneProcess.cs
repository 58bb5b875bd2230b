using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace GalvaTia.Tests
{
    /// <summary>
    /// The phone stand-in's program (stubs/Phone) run as a new user would: one process per start,
    /// its data folder kept between starts, commands on stdin and the screens read from stdout.
    /// </summary>
    public sealed class PhoneProcess : IDisposable
    {
        readonly object gate = new object();
        readonly StringBuilder block = new StringBuilder();
        readonly List<string> errors = new List<string>();
        readonly StringBuilder stderr = new StringBuilder();
        Process process;
        /// <summary>
        /// Counts screens and error lines since the last Start. Send and WaitScreens compare
        /// against this number.
        /// </summary>
        int screens;
        string latest = "";

        public PhoneProcess(string dataDir, string maker = null)
        {
            DataDir = dataDir;
            Maker = maker;
        }

        public string DataDir { get; }
        public string Maker { get; set; }
        public string Screen { get { lock (gate) return latest; } }
        public bool Exited => process == null || process.HasExited;
        public int ExitCode => process.ExitCode;

        public string Start()
        {
            // Takes the name of the folder above the test build's target folder (for
            // …/bin/Debug/net10.0/ that is "Debug"), so that the phone is run from the same
            // configuration as the tests.
            var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name;
            var dll = Path.Combine(ServerProcess.RepoRoot, "stubs", "Phone", "bin", configuration, "net10.0", "Phone.dll");
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = ServerProcess.RepoRoot,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.Environment["GALVATIA_PHONE_DIR"] = DataDir;
            if (Maker != null)
                info.Environment["GALVATIA_PHONE_MAKER"] = Maker;
            // Reset before the new process starts, so that WaitScreens(1) waits for this start's
            // first screen. `latest` and `errors` carry over from the previous run.
            lock (gate)
                screens = 0;
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => OnLine(e.Data);
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (gate) stderr.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return WaitScreens(1);
        }

        void OnLine(string line)
        {
            if (line == null)
                return;
            lock (gate)
            {
                // An error line counts as a screen, so the waiter wakes up and then fails the test
                // on it.
                if (line.StartsWith("error:"))
                {
                    errors.Add(line);
                    screens++;
                }
                else if (line.Length == 0)
                {
                    if (block.Length > 0)
                    {
                        latest = block.ToString();
                        block.Clear();
                        screens++;
                    }
                }
                else if (line.StartsWith("== ") || block.Length > 0)
                    block.AppendLine(line);
                Monitor.PulseAll(gate);
            }
        }

        string WaitScreens(int count)
        {
            // One 60 s deadline covers the whole wait. Monitor.Wait gives up `gate` while it
            // waits, which lets OnLine add lines in the meantime.
            var end = DateTime.UtcNow.AddSeconds(60);
            lock (gate)
            {
                while (screens < count)
                {
                    var left = end - DateTime.UtcNow;
                    // Fails at once if the phone exits before enough screens arrive, and shows the
                    // last screen and stderr.
                    Assert.True(left > TimeSpan.Zero && !process.HasExited, "the phone printed no screen:\n" + latest + stderr);
                    Monitor.Wait(gate, left);
                }
                // `errors` is never cleared, so after one error line every later wait in this
                // object fails.
                Assert.True(errors.Count == 0, string.Join("\n", errors) + "\n" + latest);
                return latest;
            }
        }

        /// <summary>Sends one command and returns the screen printed after it.</summary>
        public string Send(string command)
        {
            int count;
            // The target is worked out before the command is written, so a screen printed right
            // after the write cannot be missed.
            lock (gate)
                count = screens + 1;
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            return WaitScreens(count);
        }

        /// <summary>Waits until the screen holds the text, asking the phone for it now and then.</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Screen.Contains(text))
            {
                Assert.True(DateTime.UtcNow < end, "'" + text + "' not shown:\n" + Screen);
                Thread.Sleep(300);
                Send("screen");
            }
            return Screen;
        }

        /// <summary>The number of the element whose line holds the text.</summary>
        public int N(string text)
        {
            var screen = Screen;
            foreach (var line in screen.Split('\n'))
            {
                // Uses the first bracketed number on the first line that has both a number and the
                // text. On "[7] (check.png)", N("check") returns 7.
                var m = Regex.Match(line, @"\[(\d+)\]");
                if (m.Success && line.Contains(text))
                    return int.Parse(m.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException("no element '" + text + "' on the screen:\n" + screen);
        }

        public string Tap(string text) => Send("tap " + N(text));

        public string Type(string text, string value) => Send("type " + N(text) + " " + value);

        /// <summary>The page's title line and what is on top of it (popup or alert), if any.</summary>
        public string Top => Screen.Split('\n').Last(l => l.StartsWith("== "));

        public void Quit()
        {
            if (Exited)
                return;
            process.StandardInput.WriteLine("quit");
            process.StandardInput.Flush();
            // Allows up to 30 s for a clean exit, which leaves the data folder ready for the next
            // Start.
            Assert.True(process.WaitForExit(30000), "the phone did not end");
        }

        public string Restart()
        {
            Quit();
            return Start();
        }

        public void Dispose()
        {
            if (process == null)
                return;
            if (!process.HasExited)
            {
                // Kills the whole process tree, for when a test ended with the phone still
                // running.
                process.Kill(true);
                process.WaitForExit();
            }
            process.Dispose();
        }
    }
}
