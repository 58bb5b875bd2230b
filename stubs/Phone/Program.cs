// The phone stand-in (the program that plays Android's part): starts the app from this repository
// and shows its screen as text; reads one command a line from stdin until quit, EOF or the app's
// last activity finishes. Data folder: GALVATIA_PHONE_DIR; maker: GALVATIA_PHONE_MAKER.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace GalvaTia.PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The screen goes to stdout; what the app writes to the console goes to the phone's log, as to logcat.
            var screen = Console.Out;
            Console.SetOut(TextWriter.Synchronized(new LogcatWriter()));
            using (var phone = new PhoneDevice { Output = screen })
            {
                screen.WriteLine("phone: " + Android.Phone.Manufacturer + " " + Android.Phone.Model + ", data in " + Android.Phone.DataDir);
                phone.Start(args.Length > 0 ? args[0] : null);
                // Lines are read aside, so that the program also ends when the app finishes by itself.
                var lines = new BlockingCollection<string>();
                new Thread(() =>
                {
                    string read;
                    while ((read = Console.ReadLine()) != null)
                        lines.Add(read);
                    lines.CompleteAdding();
                }) { IsBackground = true }.Start();
                while (!phone.Finished && !lines.IsCompleted)
                {
                    if (!lines.TryTake(out var line, 200))
                        continue;
                    phone.Command(line);
                    if (line.Trim() == "quit")
                        break;
                }
                if (!phone.Finished)
                    phone.Quit();
            }
            screen.WriteLine("phone: off");
            return 0;
        }
    }

    /// <summary>Console output of the app: one phone.log line ("stdout") per line written.</summary>
    sealed class LogcatWriter : TextWriter
    {
        readonly StringBuilder line = new StringBuilder();

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            if (value == '\n')
            {
                Android.Phone.Log("stdout", line.ToString().TrimEnd('\r'));
                line.Clear();
            }
            else
                line.Append(value);
        }
    }
}
