// Stand-in for Xamarin.Essentials' SecureStorage: the saved login (user, password, pin), kept in
// secure-storage.txt in the phone's data folder, apart from the plain preferences.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly KeyValueFile store = new KeyValueFile("secure-storage.txt");

        /// <summary>The stored value, or null when the key was never set.</summary>
        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            return Task.FromResult(store.TryGet(key, out _, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            store.Set(key, 's', value);
            return Task.CompletedTask;
        }
    }
}
