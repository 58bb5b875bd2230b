// Stand-in for Xamarin.Essentials' Preferences: the app's settings, kept in preferences.txt in the
// phone's data folder so they outlive the process, as Android's SharedPreferences do.
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike Xamarin.Essentials, which also offers Clear, an optional sharedName and overloads for
    /// long, float, double and DateTime, this stub stores only text, bool and int values.
    /// </summary>
    public static class Preferences
    {
        const char StringType = 's';
        const char BoolType = 'b';
        const char IntType = 'i';

        static readonly KeyValueFile store = new KeyValueFile("preferences.txt");

        public static bool ContainsKey(string key)
        {
            return store.ContainsKey(key);
        }

        public static void Remove(string key)
        {
            store.Remove(key);
        }

        public static string Get(string key, string defaultValue)
        {
            return store.TryGet(key, out var type, out var value) && type == StringType ? value : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            if (store.TryGet(key, out var type, out var value) && type == BoolType && bool.TryParse(value, out var result))
                return result;
            return defaultValue;
        }

        public static int Get(string key, int defaultValue)
        {
            if (store.TryGet(key, out var type, out var value) && type == IntType
                && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                return result;
            return defaultValue;
        }

        /// <summary>Stores the text; a null value removes the key, as on Android.</summary>
        public static void Set(string key, string value)
        {
            if (value == null)
                store.Remove(key);
            else
                store.Set(key, StringType, value);
        }

        public static void Set(string key, bool value)
        {
            store.Set(key, BoolType, value ? bool.TrueString : bool.FalseString);
        }

        public static void Set(string key, int value)
        {
            store.Set(key, IntType, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
