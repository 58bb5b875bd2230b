// Stand-in for Microsoft.AppCenter.Crashes: handled errors with their properties, written to the
// telemetry log once the service has been started with AppCenter.Start.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!Telemetry.IsStarted(typeof(Crashes)) || exception == null)
                return;
            Telemetry.Write("error", exception.GetType().FullName + " " + Telemetry.Format(properties) + " " + exception);
        }
    }
}
