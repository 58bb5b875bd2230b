// Stand-in support for Xamarin.Essentials' DeviceInfo.Version and AppInfo.Version: turns Android's
// version texts ("11", "1.0.3") into a System.Version.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    internal static class VersionText
    {
        public static Version Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new Version(0, 0);
            text = text.Trim();
            if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var major))
                return new Version(major, 0);
            return Version.TryParse(text, out var version) ? version : new Version(0, 0);
        }
    }
}
