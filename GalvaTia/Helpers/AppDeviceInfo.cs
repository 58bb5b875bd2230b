/*
 * Reports the device and app identity and checks whether the installed app is current against two
 * sources. IsUsingLatestVersion relies on GetLatestVersionNumber, which downloads the store
 * listing page and pulls a dotted version out of its HTML with a regular expression.
 * IsUsingLatestImsVersion relies on GetLatestImsVersion, which posts a form to a version server
 * and reads back a VersionModel, then compares build numbers. Errors are passed to App.TrackError.
 * The only shared state is the static URL fields.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia.Helpers
{
    public static class AppDeviceInfo
    {
        public static readonly string AppImsServerVersionUrl = "https://updates.example/api/app.php";
        /// <summary>
        /// Built once, when the class is first used, from the app's package name.
        /// </summary>
        public static readonly string AppImsDownloadUrl = $"https://downloads.example/{AppInfo.PackageName}.apk";

        public static string DeviceInfoString
        {
            get
            {                     
                string divider = ";";
                string appVersion = AppInfo.VersionString;
                string appBuild = AppInfo.BuildString;
                var devideModel = DeviceInfo.Model;
                var devideManufacturer = DeviceInfo.Manufacturer;
                var deviceOSVersion = DeviceInfo.Version;

                // Joins five values with semicolons in this order: app version, build, model,
                // manufacturer, OS version, for example "1.2;15;ModelX;MakerY;10.0".
                return appVersion + divider + appBuild + divider + devideModel + divider + devideManufacturer + divider + $"{deviceOSVersion}";
            }
        }

        /// <summary>
        /// Returns true when the store version is not newer than the installed one. For example,
        /// store "1.4.0" against installed "1.5.0" gives CompareTo -1, so the result is true.
        /// Returns null when no version was found. It also returns null when an error occurs, which
        /// includes a store text that is not a dotted number, since Version.Parse then throws.
        /// </summary>
        public static async Task<bool?> IsUsingLatestVersion()
        {
            var appStoreVersion = string.Empty;
            try
            {
                appStoreVersion = await GetLatestVersionNumber();
                if (!string.IsNullOrWhiteSpace(appStoreVersion))
                    return Version.Parse(appStoreVersion).CompareTo(Version.Parse(AppInfo.VersionString)) <= 0;
                else
                    return null;
            }
            catch (Exception e)
            {
                App.TrackError(e);
                return null;
            }
        }

        /// <summary>
        /// An empty string means no version was found. SendAsync sits outside the inner try, so
        /// network errors reach the caller.
        /// </summary>
        public static async Task<string> GetLatestVersionNumber()
        {
            string id = AppInfo.PackageName;
            string version = string.Empty;
            var appUrl = $@"https://play.google.com/store/apps/details?id={id}&hl=en&ah=fVbEnJAruSaO1QBjlOH12djJbnU";
            using (var request = new HttpRequestMessage(HttpMethod.Get, appUrl))
            using (var handler = new HttpClientHandler())
            using (var client = new HttpClient(handler))
            using (var responseMsg = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead))
            {
                var isSucceed = responseMsg.IsSuccessStatusCode;

                try
                {                    
                    // Group 1 captures the text inside the span that follows the "Current Version"
                    // label.
                    System.Text.RegularExpressions.Group versionGroup = System.Text.RegularExpressions.Regex.Match(await responseMsg.Content.ReadAsStringAsync(), @"<div[^>]*>Current Version</div><span[^>]*><div><span[^>]*>(.*?)<").Groups[1];
                    // With no match, Success is false and version stays empty.
                    if (versionGroup.Success)
                        version = versionGroup.Value.Trim();
                }
                catch (Exception)
                {
                    return version;
                }
            }
            return version;
        }



        /// <summary>
        /// Android only: true when the local build number is at least the server's Build, for
        /// example local "42" against server 41 gives true. Other platforms and a null server reply
        /// give null, while an exception gives false.
        /// </summary>
        public static async Task<bool?> IsUsingLatestImsVersion()
        {            
            try
            {
                //IMS versione
                VersionModel imsVersion = await GetLatestImsVersion();

                if (imsVersion == null)
                    return null;

                if (Device.RuntimePlatform == Device.Android)
                {
                    return  AppInfo.BuildString.ToInt() >= imsVersion.Build;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                App.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Posts a token and an app_id prefixed "IOS_" or "AND_" plus the package name. A success
        /// status is deserialized into VersionModel. Any other status throws RemoteException, which
        /// the catch below records before returning null, so callers see null for every failure.
        /// </summary>
        public static async Task<VersionModel> GetLatestImsVersion()
        {
            try
            {
                // The using declarations dispose the request, client and response when the try
                // block ends.
                using var request = new HttpRequestMessage(HttpMethod.Post, AppImsServerVersionUrl);

                using var client = new HttpClient();

                var FormContent = new System.Collections.Generic.Dictionary<string, string>();
                FormContent.Add("token", "YOUR_IMS_TOKEN");
                if (Device.RuntimePlatform == Device.iOS)
                    FormContent.Add("app_id", "IOS_" + Xamarin.Essentials.AppInfo.PackageName);
                else
                    FormContent.Add("app_id", "AND_" + Xamarin.Essentials.AppInfo.PackageName);

                request.Content = new FormUrlEncodedContent(FormContent);

                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);

                var code = (int)response.StatusCode;

                if (response.IsSuccessStatusCode)
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<VersionModel>(await response.Content.ReadAsStringAsync());
                else                  
                    throw new RemoteException(code, response.ReasonPhrase);
            }
            catch (Exception e)
            {
                App.TrackError(e);
                return null;
            }
        }

    }
}
