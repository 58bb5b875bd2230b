// Stand-in for android.content.Intent and IntentFilter: a message naming an action (or a component),
// categories, data and typed extras; a filter says which broadcasts a receiver takes, by Android's
// rules (action listed, every category of the intent listed, no data unless the filter names some).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionInstallPackage = "android.intent.action.INSTALL_PACKAGE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        readonly List<string> categories = new List<string>();
        readonly Bundle extras = new Bundle();

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>An explicit intent for a component of this app, named by its .NET type.</summary>
        public Intent(Context packageContext, Type type) =>
            Component = new ComponentName(packageContext.PackageName, type.FullName);

        public Intent(Intent original)
        {
            Action = original.Action;
            Data = original.Data;
            Type = original.Type;
            Package = original.Package;
            Component = original.Component;
            Flags = original.Flags;
            categories.AddRange(original.categories);
            extras.PutAll(original.extras);
        }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public string Package { get; private set; }
        public ComponentName Component { get; private set; }
        public ActivityFlags Flags { get; private set; }

        /// <summary>The categories, or null when there are none (as Android answers).</summary>
        public ICollection<string> Categories => categories.Count == 0 ? null : categories.ToList();

        /// <summary>A copy of the extras, or null when there are none.</summary>
        public Bundle Extras => extras.IsEmpty ? null : new Bundle(extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!categories.Contains(category))
                categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, Bundle value) => Put(name, value);

        Intent Put(string name, object value)
        {
            extras.Put(name, value);
            return this;
        }

        /// <summary>The string extra, or null when missing or of another type.</summary>
        public string GetStringExtra(string name) => extras.Get(name) as string;

        public long GetLongExtra(string name, long defaultValue) => extras.Get(name) is long l ? l : defaultValue;

        /// <summary>Intent.filterEquals: same action, data, type, package, component and categories.</summary>
        public bool FilterEquals(Intent other) =>
            other != null && Action == other.Action && DataString == other.DataString && Type == other.Type
            && Package == other.Package && Equals(Component, other.Component)
            && new HashSet<string>(categories).SetEquals(other.categories);

        internal void ReplaceExtras(Intent from)
        {
            extras.Clear();
            extras.PutAll(from.extras);
        }

        public override string ToString()
        {
            var s = new StringBuilder("Intent {");
            if (Action != null) s.Append(" act=").Append(Action);
            if (categories.Count > 0) s.Append(" cat=[").Append(string.Join(",", categories)).Append(']');
            if (Data != null) s.Append(" dat=").Append(Data);
            if (Type != null) s.Append(" typ=").Append(Type);
            if (Flags != 0) s.Append(" flg=0x").Append(((int)Flags).ToString("x"));
            if (Package != null) s.Append(" pkg=").Append(Package);
            if (Component != null) s.Append(" cmp=").Append(Component.FlattenToString());
            if (!extras.IsEmpty) s.Append(" (has extras)");
            return s.Append(" }").ToString();
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action) => AddAction(action);

        public void AddAction(string action)
        {
            if (action != null && !actions.Contains(action))
                actions.Add(action);
        }

        public void AddCategory(string category)
        {
            if (category != null && !categories.Contains(category))
                categories.Add(category);
        }

        /// <summary>Android's match for a broadcast: the action is listed and so is every category.</summary>
        public bool Matches(Intent intent)
        {
            if (intent.Action == null || !actions.Contains(intent.Action))
                return false;
            if (intent.Categories != null && intent.Categories.Any(c => !categories.Contains(c)))
                return false;
            return intent.Data == null && intent.Type == null;
        }

        public override string ToString() =>
            "IntentFilter {act=[" + string.Join(",", actions) + "] cat=[" + string.Join(",", categories) + "]}";
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        FromBackground = 0x4,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
    }

    /// <summary>A component that receives the broadcasts its registration's filter matches.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        /// <summary>The result code of the broadcast being received (Ok for a plain SendBroadcast).</summary>
        public Android.App.Result ResultCode { get; set; }

        public abstract void OnReceive(Context context, Intent intent);
    }
}
