// Stand-in for Android's package manager: what the phone knows of the installed app from its
// AndroidManifest.xml (package, version, declared activities and the launcher one, services,
// FileProvider authorities, requested permissions), and how it finds a component's .NET type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android
{
    public static partial class Phone
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly object manifestLock = new object();
        static bool manifestLoaded;
        static List<string> activities = new List<string>();
        static List<string> services = new List<string>();
        static List<string> authorities = new List<string>();
        static List<string> requestedPermissions = new List<string>();
        static string launcherActivity;

        /// <summary>The manifest file read, or null.</summary>
        public static string ManifestPath { get; private set; }

        /// <summary>Declared activities, by class name (the .NET full type name).</summary>
        public static IReadOnlyList<string> DeclaredActivities { get { EnsureManifest(); return activities; } }

        /// <summary>The activity with the MAIN/LAUNCHER intent filter, or null.</summary>
        public static string LauncherActivity { get { EnsureManifest(); return launcherActivity; } }

        public static IReadOnlyList<string> DeclaredServices { get { EnsureManifest(); return services; } }
        public static IReadOnlyList<string> ProviderAuthorities { get { EnsureManifest(); return authorities; } }
        public static IReadOnlyList<string> RequestedPermissions { get { EnsureManifest(); return requestedPermissions; } }

        /// <summary>
        /// Reads the app's AndroidManifest.xml: package name, versionName, versionCode, activities
        /// (and the launcher), services, provider authorities and uses-permission entries.
        /// </summary>
        public static void LoadManifest(string path)
        {
            var doc = XDocument.Load(path);
            var manifest = doc.Root;
            if (manifest == null || manifest.Name.LocalName != "manifest")
                throw new InvalidDataException(path + " is not an AndroidManifest.xml");
            var package = (string)manifest.Attribute("package")
                ?? throw new InvalidDataException(path + ": the manifest has no package");
            string Name(XElement e)
            {
                var name = (string)e.Attribute(AndroidNs + "name");
                // Only a name that starts with a dot gets the package prefixed here; Android also
                // turns a name with no dot at all into the package, a dot and the name.
                return name != null && name.StartsWith(".") ? package + name : name;
            }
            var application = manifest.Element("application");
            var declared = new List<string>();
            string launcher = null;
            foreach (var activity in application?.Elements("activity") ?? Enumerable.Empty<XElement>())
            {
                var name = Name(activity);
                declared.Add(name);
                var isLauncher = activity.Elements("intent-filter").Any(f =>
                    f.Elements("action").Any(a => (string)a.Attribute(AndroidNs + "name") == Android.Content.Intent.ActionMain)
                    && f.Elements("category").Any(c => (string)c.Attribute(AndroidNs + "name") == Android.Content.Intent.CategoryLauncher));
                // Only the first MAIN/LAUNCHER activity is kept here; Android accepts several
                // launcher activities and also finds them on activity-alias elements, which this
                // stub does not read.
                if (isLauncher && launcher == null)
                    launcher = name;
            }
            lock (manifestLock)
            {
                Android.App.Application.PackageNameValue = package;
                Android.App.Application.VersionName = (string)manifest.Attribute(AndroidNs + "versionName") ?? "";
                Android.App.Application.VersionCode = long.TryParse((string)manifest.Attribute(AndroidNs + "versionCode"), out var code) ? code : 0;
                activities = declared;
                launcherActivity = launcher;
                services = (application?.Elements("service") ?? Enumerable.Empty<XElement>()).Select(Name).ToList();
                authorities = (application?.Elements("provider") ?? Enumerable.Empty<XElement>())
                    .SelectMany(p => ((string)p.Attribute(AndroidNs + "authorities") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    .ToList();
                requestedPermissions = manifest.Elements("uses-permission").Select(Name).ToList();
                ManifestPath = Path.GetFullPath(path);
                manifestLoaded = true;
            }
            Log("package", package + " " + Android.App.Application.VersionName + " (" + Android.App.Application.VersionCode + ") from " + ManifestPath);
        }

        /// <summary>Without LoadManifest, the manifest the Droid project copies beside the program is read.</summary>
        static void EnsureManifest()
        {
            lock (manifestLock)
            {
                if (manifestLoaded)
                    return;
                manifestLoaded = true;
            }
            var beside = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (File.Exists(beside))
                LoadManifest(beside);
        }

        /// <summary>
        /// The .NET type of a component class name: searched in the loaded assemblies, else in the
        /// assembly named like the longest namespace prefix of the name that can be loaded.
        /// </summary>
        public static Type ResolveType(string fullName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(fullName, false);
                if (type != null)
                    return type;
            }
            var name = fullName;
            for (var dot = name.LastIndexOf('.'); dot > 0; dot = name.LastIndexOf('.'))
            {
                name = name.Substring(0, dot);
                try
                {
                    var type = Assembly.Load(new AssemblyName(name)).GetType(fullName, false);
                    if (type != null)
                        return type;
                }
                catch (IOException)
                {
                }
                catch (BadImageFormatException)
                {
                }
            }
            return null;
        }

        /// <summary>Loads the assemblies of the components the manifest declares.</summary>
        public static void LoadAppAssemblies()
        {
            foreach (var name in DeclaredActivities.Concat(DeclaredServices))
                ResolveType(name);
        }

        static readonly Dictionary<int, string> resourceNames = new Dictionary<int, string>();

        /// <summary>"raw/BIP" for an id of the app's Resource.Raw.BIP, searched in loaded assemblies; null if none.</summary>
        public static string FindResourceName(int id)
        {
            lock (resourceNames)
            {
                if (resourceNames.TryGetValue(id, out var known))
                    return known;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                        continue;
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var kind in types.Where(t => t.DeclaringType != null && t.DeclaringType.Name == "Resource"))
                    {
                        foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (field.IsLiteral && field.FieldType == typeof(int) && (int)field.GetRawConstantValue() == id)
                            {
                                var found = kind.Name.ToLowerInvariant() + "/" + field.Name;
                                resourceNames[id] = found;
                                return found;
                            }
                        }
                    }
                }
                return null;
            }
        }
    }
}
