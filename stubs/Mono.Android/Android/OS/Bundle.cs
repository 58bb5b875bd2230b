// Stand-in for android.os.Bundle: a map of named values keeping their types (strings, bundles,
// arrays), used for intent extras and for the settings the app sends to the scanner service.
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other) => PutAll(other);

        public bool IsEmpty => values.Count == 0;
        public ICollection<string> KeySet() => new List<string>(values.Keys);

        public void PutString(string key, string value) => values[key] = value;
        public void PutBundle(string key, Bundle value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public void PutParcelableArray(string key, IParcelable[] value) => values[key] = value;

        public void Remove(string key) => values.Remove(key);

        public string GetString(string key) => Get(key) as string;
        public Bundle GetBundle(string key) => Get(key) as Bundle;
        public IParcelable[] GetParcelableArray(string key) => Get(key) as IParcelable[];

        /// <summary>The value under the key, of whatever type it was put with, or null.</summary>
        public object Get(string key) => key != null && values.TryGetValue(key, out var v) ? v : null;

        internal void Put(string key, object value) => values[key] = value;

        internal void PutAll(Bundle other)
        {
            foreach (var kv in other.values)
                values[kv.Key] = kv.Value;
        }

        internal void Clear() => values.Clear();

        public override string ToString() => "Bundle[" + string.Join(", ", values.Keys) + "]";
    }
}
