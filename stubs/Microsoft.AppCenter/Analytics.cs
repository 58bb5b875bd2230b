// Stand-in for Microsoft.AppCenter.Analytics: custom events with their properties, written to the
// telemetry log once the service has been started with AppCenter.Start.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!Telemetry.IsStarted(typeof(Analytics)) || string.IsNullOrEmpty(name))
                return;
            Telemetry.Write("event", name + " " + Telemetry.Format(properties));
        }
    }
}
