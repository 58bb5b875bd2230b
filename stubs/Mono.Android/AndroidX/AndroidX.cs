// Stand-in for the AndroidX pieces the app calls: NotificationCompat.Builder (builds a
// notification), ContextCompat.CheckSelfPermission, and FileProvider, which gives a content:// Uri
// for a file of the phone's data folder under an authority the manifest declares.
using System;
using System.IO;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly string channelId;
            string title, text;
            int smallIcon;
            bool ongoing;

            public Builder(Context context, string channelId) => this.channelId = channelId;

            public Builder SetContentTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                smallIcon = icon;
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                this.ongoing = ongoing;
                return this;
            }

            public Notification Build()
            {
                // This stub throws at Build when no small icon is set. AndroidX builds such a
                // notification, and Android's NotificationManager rejects it only when it is
                // posted.
                if (smallIcon == 0)
                    throw new Java.Lang.IllegalArgumentException("Invalid notification (no valid small icon)");
                return new Notification(channelId, title, text, smallIcon, ongoing);
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// content://AUTHORITY/ROOT/PATH for a file under the phone's data folder: ROOT is
        /// external_files for the app's own external folder (files/), external for the rest.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!Phone.ProviderAuthorities.Contains(authority))
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var dataDir = Path.GetFullPath(Phone.DataDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var appFiles = dataDir + "files" + Path.DirectorySeparatorChar;
            string root, relative;
            // This stub fixes the root names. The real FileProvider takes them from the paths XML
            // that the provider's meta-data names.
            if (file.AbsolutePath.StartsWith(appFiles, StringComparison.Ordinal))
            {
                root = "external_files";
                relative = file.AbsolutePath.Substring(appFiles.Length);
            }
            else if (file.AbsolutePath.StartsWith(dataDir, StringComparison.Ordinal))
            {
                root = "external";
                relative = file.AbsolutePath.Substring(dataDir.Length);
            }
            else
            {
                throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
            }
            var segments = relative.Split(Path.DirectorySeparatorChar);
            for (var i = 0; i < segments.Length; i++)
                segments[i] = Uri.EscapeDataString(segments[i]);
            return Android.Net.Uri.Parse("content://" + authority + "/" + root + "/" + string.Join("/", segments));
        }
    }
}
