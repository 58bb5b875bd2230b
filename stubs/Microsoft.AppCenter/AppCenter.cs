// Stand-in for Microsoft.AppCenter's AppCenter.Start: starts the telemetry services named by type
// (Analytics, Crashes). The App Center service is not rebuilt here: a started service writes each
// event as one line of telemetry.log in the phone's data folder, and events of a service not yet
// started are dropped, as the real SDK drops them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The secret is either the Android app secret itself or a list such as
        /// "ios=...;android=...;", from which the Android one is taken. Without an Android secret
        /// nothing starts.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            var secret = AndroidSecret(appSecret);
            if (string.IsNullOrWhiteSpace(secret))
            {
                Telemetry.Write("start-failed", "no Android app secret in \"" + appSecret + "\"; nothing started");
                return;
            }
            var started = Telemetry.Start(services ?? new Type[0]);
            if (started.Count > 0)
                Telemetry.Write("start", string.Join(",", started.Select(s => s.Name)) + " secret=" + secret);
        }

        static string AndroidSecret(string appSecret)
        {
            if (appSecret == null)
                return null;
            if (!appSecret.Contains("="))
                return appSecret.Trim();
            foreach (var part in appSecret.Split(';'))
            {
                var eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("android", StringComparison.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim();
            }
            return null;
        }
    }

    /// <summary>The started services and the log file their events go to.</summary>
    internal static class Telemetry
    {
        static readonly object gate = new object();
        static readonly HashSet<Type> started = new HashSet<Type>();

        public static string LogPath => Path.Combine(Android.Phone.DataDir, "telemetry.log");

        /// <summary>Starts the known services among the given ones; returns those newly started.</summary>
        public static List<Type> Start(IEnumerable<Type> services)
        {
            var known = new[] { typeof(Analytics.Analytics), typeof(Crashes.Crashes) };
            var added = new List<Type>();
            lock (gate)
            {
                foreach (var service in services)
                {
                    if (service != null && known.Contains(service) && started.Add(service))
                        added.Add(service);
                }
            }
            return added;
        }

        public static bool IsStarted(Type service)
        {
            lock (gate)
                return started.Contains(service);
        }

        public static void Write(string kind, string text)
        {
            var line = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) + " " + kind + " " + OneLine(text);
            lock (gate)
                File.AppendAllText(LogPath, line + Environment.NewLine);
        }

        public static string Format(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
                return "{}";
            var sb = new StringBuilder("{");
            foreach (var pair in properties)
            {
                if (sb.Length > 1)
                    sb.Append(", ");
                sb.Append(pair.Key).Append('=').Append(pair.Value);
            }
            return sb.Append('}').ToString();
        }

        static string OneLine(string text)
        {
            return (text ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }
    }
}
