/*
 * Handles app updates on Android. ImsVersionUpdated asks a server for the latest build number and
 * compares it with the installed build. CheckApk turns a newer build into a call to InstallApk(),
 * which opens the ShowNote activity. InstallApk(string) launches the system installer for a local
 * apk file, and InstallApp opens the app's store page. Every returned task is already completed,
 * and most errors go to App.TrackError instead of being thrown.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Net;
using Java.IO;
using AndroidX.Core.Content;
using System.Globalization;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(GalvaTia.Droid.InstallationManager))]
namespace GalvaTia.Droid
{
    /// <summary>
    /// Handles installation and updating of the in-house distributed apk.
    /// </summary>
    public class InstallationManager : IInstallationManager
    {
        /// <summary>
        /// Built once, from the running package name, when the type is first used.
        /// </summary>
        public static readonly string AppImsServerVersionUrl =
            "https://updates.example/api/app.php?token=YOUR_API_TOKEN&app_id=AND_" + Android.App.Application.Context.PackageName;


        public static readonly string AppImsDownloadUrl =
            "https:////downloads.example/" + Android.App.Application.Context.PackageName + ".apk";

        /// <summary>
        /// Takes the user to the store page of this application.
        /// </summary>
        public System.Threading.Tasks.Task InstallApp()
        {
            string packageName = Android.App.Application.Context.PackageName;
            try
            {
                // The market scheme with the store package set opens the page in the store app; if
                // that app is missing, ActivityNotFoundException leads to the web page below.
                var playStoreIntent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse("market://details?id=" + packageName));
                playStoreIntent.SetPackage("com.android.vending");
                // NewTask is needed because the activity is started from the application context
                // rather than from an activity.
                playStoreIntent.SetFlags(ActivityFlags.NewTask);

                Android.App.Application.Context.StartActivity(playStoreIntent);
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                //Play Store not installed try webpage
                Intent otherStoreIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + packageName));
                otherStoreIntent.SetFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(otherStoreIntent);
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }

            // The task completes with true even after a tracked error.
            return Task.FromResult(true);
        }

        /// <summary>
        /// method that shows the download apk notes
        /// </summary>
        public void DownloadApk()
        {
            var context = Android.App.Application.Context;

            // ShowNote is the step that both InstallApk() and CheckApk lead to.
            Intent intent = new Intent(context, typeof(ShowNote));
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }

        /// <summary>
        /// Method that starts the installation of the given apk.
        /// </summary>
        public System.Threading.Tasks.Task InstallApk(string apkUrl)
        {
            try
            {
                var context = Android.App.Application.Context;

                File fileApk = new File(apkUrl);
                // From API 24 a file URI cannot be handed to another app. The file is therefore
                // shared through the FileProvider registered under the package name plus
                // .provider, with read permission granted. Older versions use the file URI and the
                // apk MIME type directly.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    Android.Net.Uri fileUri = FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".provider", fileApk);

                    Intent installApkIntent = new Intent(Intent.ActionInstallPackage);
                    installApkIntent.SetData(fileUri); 
                    installApkIntent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);

                    context.StartActivity(installApkIntent);
                }
                else
                {
                    Android.Net.Uri fileUri = Android.Net.Uri.FromFile(fileApk);

                    Intent installApkIntent = new Intent(Intent.ActionView);
                    installApkIntent.SetDataAndType(fileUri, "application/vnd.android.package-archive");
                    installApkIntent.SetFlags(ActivityFlags.NewTask);

                    context.StartActivity(installApkIntent);
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Method that starts the installation of the authorized version from the download address
        /// </summary>
        public System.Threading.Tasks.Task InstallApk()
        {
            // InstallApk(string) installs a local file, so the apk is downloaded first.
            DownloadApk();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Mehod that check the new version woking with ImsVersionUpdated to call install the app
        /// </summary>
        public System.Threading.Tasks.Task CheckApk()
        {
            // An unknown (null) result and false both end with a task completed with false; only
            // true opens the update notes.
            bool? shouldUpdate = ImsVersionUpdated();
            if (shouldUpdate == null || shouldUpdate == false)
            {
                return Task.FromResult(false);
            }

            return InstallApk();
        }

        /// <summary>
        /// compares the installed build version with the one published on the server; true when the server has a higher build
        /// </summary>
        public bool? ImsVersionUpdated()
        {
            try
            {
                string newVer = string.Empty;
                var currentVer = VersionTracking.CurrentBuild;
                // An empty or non-numeric build cannot be compared, so the answer is null rather
                // than false.
                if (string.IsNullOrEmpty(currentVer) || !currentVer.IsNumeric())
                {
                    return null;
                }
                var currentV = int.Parse(currentVer);
                var request = (HttpWebRequest)WebRequest.Create(AppImsServerVersionUrl);
                request.AutomaticDecompression = DecompressionMethods.GZip;

                // GetResponse is synchronous, so the calling thread waits for the server to
                // answer.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = new System.IO.StreamReader(stream))
                {
                    newVer = reader.ReadToEnd();
                }
                // The body must be a whole number in current-culture format. Surrounding
                // whitespace and group separators are accepted, so with an English culture 1,042
                // reads as 1042.
                var parsed = int.TryParse(newVer, NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out var remoteVersion);
                if (!parsed)
                {
                    return null;
                }
                // Example: installed build 41 with a server body of 42 gives true; a body of 41 or
                // 40 gives false.
                return remoteVersion > currentV;
            }
            catch (Exception ex)
            {
                // Network and parse failures are tracked and reported as null, the same as an
                // unknown result.
                App.TrackError(ex);
                return null;
            }
        }
    }
}
