// Stand-in for the phone's barcode scanner hardware and its vendor service: a scan becomes the
// broadcast the scanner of the phone's maker sends (Zebra DataWedge as the app's profile configured
// it, Newland "Alps" nlscan, M3 Mobile, Urovo; a Honeywell phone sends the same broadcast as
// M3 Mobile). DataWedge takes its configuration from the com.motorolasolutions.emdk.datawedge.api.ACTION
// broadcasts the app sends.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android
{
    public static partial class Phone
    {
        const string DataWedgeBase = "com.motorolasolutions.emdk.datawedge";
        const string DataWedgeApi = DataWedgeBase + ".api.ACTION";

        sealed class DataWedgeProfile
        {
            public bool Enabled;
            public bool IntentOutput;
            public string IntentAction;
            public string IntentCategory;
            public List<string> Packages = new List<string>();
        }

        static readonly object scannerLock = new object();
        static readonly Dictionary<string, DataWedgeProfile> dataWedgeProfiles = new Dictionary<string, DataWedgeProfile>();
        static bool dataWedgeEnabled = true;
        static string dataWedgeActiveProfile;

        static bool IsZebra => Manufacturer.ToUpperInvariant().Contains("ZEBRA");

        /// <summary>The scan trigger: the scanner reads CODE and its service broadcasts it; false if nothing was sent.</summary>
        public static bool Scan(string code)
        {
            Intent intent;
            var maker = Manufacturer.ToUpperInvariant();
            if (IsZebra)
            {
                DataWedgeProfile profile;
                lock (scannerLock)
                    profile = dataWedgeEnabled && dataWedgeActiveProfile != null && dataWedgeProfiles.TryGetValue(dataWedgeActiveProfile, out var p) ? p : null;
                if (profile == null || !profile.Enabled || !profile.IntentOutput || string.IsNullOrEmpty(profile.IntentAction))
                {
                    Log("scan", code + ": DataWedge has no profile with intent output for " + Android.App.Application.PackageNameValue);
                    return false;
                }
                intent = new Intent(profile.IntentAction);
                if (!string.IsNullOrEmpty(profile.IntentCategory))
                    intent.AddCategory(profile.IntentCategory);
                foreach (var prefix in new[] { DataWedgeBase, "com.symbol.datawedge" })
                {
                    intent.PutExtra(prefix + ".source", "scanner");
                    // Every scan is labelled Code 128 whatever CODE is, and the branches below
                    // also send fixed symbology values; the real scanner services report the
                    // symbology actually read.
                    intent.PutExtra(prefix + ".label_type", "LABEL-TYPE-CODE128");
                    intent.PutExtra(prefix + ".data_string", code);
                }
            }
            else if (maker == "ALPS")
            {
                intent = new Intent("nlscan.action.SCANNER_RESULT")
                    .PutExtra("SCAN_BARCODE1", code)
                    .PutExtra("SCAN_BARCODE2", "")
                    .PutExtra("SCAN_BARCODE_TYPE", 1)
                    .PutExtra("SCAN_STATE", "ok");
            }
            else if (maker == "M3MOBILE" || maker == "HONEYWELL")
            {
                intent = new Intent("com.android.server.scannerservice.broadcast")
                    .PutExtra("m3scannerdata", code)
                    .PutExtra("m3scanner_code_type", "Code 128");
            }
            else if (maker == "UROVO")
            {
                intent = new Intent("android.intent.ACTION_DECODE_DATA")
                    .PutExtra("barcode_string", code)
                    .PutExtra("length", code.Length);
            }
            else
            {
                Log("scan", code + ": no scanner service of " + Manufacturer + " on this phone");
                return false;
            }
            Log("scan", code);
            // The scan always goes out as a broadcast; DataWedge instead follows the profile's
            // intent_delivery setting, which defaults to starting an activity, and this stub never
            // reads that setting.
            SendBroadcast(intent);
            return true;
        }

        /// <summary>DataWedge's side of a broadcast: the API intents configure its profiles.</summary>
        static void DataWedgeObserve(Intent intent)
        {
            // Only the legacy motorolasolutions API action is watched here; DataWedge also takes
            // com.symbol.datawedge.api.ACTION, which this stub ignores, and here no result
            // broadcast is ever sent back, even when one is asked for.
            if (!IsZebra || intent.Action != DataWedgeApi)
                return;
            lock (scannerLock)
            {
                if (intent.Extras is Bundle extras)
                {
                    foreach (var key in extras.KeySet())
                    {
                        var command = key.Substring(key.LastIndexOf('.') + 1);
                        var value = extras.Get(key);
                        switch (command)
                        {
                            case "ENABLE_DATAWEDGE":
                                dataWedgeEnabled = value is bool b ? b : dataWedgeEnabled;
                                break;
                            case "CREATE_PROFILE":
                                if (value is string created && !dataWedgeProfiles.ContainsKey(created))
                                    dataWedgeProfiles[created] = new DataWedgeProfile();
                                break;
                            case "SWITCH_TO_PROFILE":
                                if (value is string name && dataWedgeProfiles.ContainsKey(name))
                                    dataWedgeActiveProfile = name;
                                break;
                            case "SET_CONFIG":
                                if (value is Bundle config)
                                    ApplyDataWedgeConfig(config);
                                break;
                        }
                    }
                }
            }
        }

        static void ApplyDataWedgeConfig(Bundle config)
        {
            var name = config.GetString("PROFILE_NAME");
            if (name == null)
                return;
            // A profile that exists is updated in place whatever CONFIG_MODE says, so OVERWRITE
            // does not reset it to defaults as DataWedge does.
            if (!dataWedgeProfiles.TryGetValue(name, out var profile))
            {
                if (config.GetString("CONFIG_MODE") != "CREATE_IF_NOT_EXIST" && config.GetString("CONFIG_MODE") != "UPDATE")
                    return;
                dataWedgeProfiles[name] = profile = new DataWedgeProfile();
            }
            if (config.GetString("PROFILE_ENABLED") is string enabled)
                profile.Enabled = string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase);
            foreach (var app in config.GetParcelableArray("APP_LIST") ?? new IParcelable[0])
            {
                if (app is Bundle appBundle && appBundle.GetString("PACKAGE_NAME") is string package && !profile.Packages.Contains(package))
                    profile.Packages.Add(package);
            }
            var plugin = config.GetBundle("PLUGIN_CONFIG");
            if (plugin?.GetString("PLUGIN_NAME") == "INTENT" && plugin.GetBundle("PARAM_LIST") is Bundle param)
            {
                if (param.GetString("intent_output_enabled") is string output)
                    profile.IntentOutput = string.Equals(output, "true", StringComparison.OrdinalIgnoreCase);
                if (param.GetString("intent_action") is string action)
                    profile.IntentAction = action;
                if (param.GetString("intent_category") is string category)
                    profile.IntentCategory = category;
            }
            if (profile.Packages.Contains(Android.App.Application.PackageNameValue))
                dataWedgeActiveProfile = name;
        }
    }
}
