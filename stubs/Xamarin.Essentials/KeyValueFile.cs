// Stand-in for the storage under Xamarin.Essentials' Preferences and SecureStorage (Android's
// SharedPreferences files): a small text file in the phone's data folder, one entry a line as
// "key<TAB>type<TAB>value" with tabs, newlines and backslashes escaped. Every call reads the file
// afresh, so a value written by an earlier process, or a new data folder set by a test, is seen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Xamarin.Essentials
{
    internal sealed class KeyValueFile
    {
        static readonly object fileLock = new object();

        readonly string fileName;

        public KeyValueFile(string fileName)
        {
            this.fileName = fileName;
        }

        string FilePath => Path.Combine(Android.Phone.DataDir, fileName);

        /// <summary>Reads one entry; false when the key is not stored.</summary>
        public bool TryGet(string key, out char type, out string value)
        {
            lock (fileLock)
            {
                var entries = Read(FilePath);
                if (entries.TryGetValue(key, out var entry))
                {
                    type = entry.Type;
                    value = entry.Value;
                    return true;
                }
            }
            type = '\0';
            value = null;
            return false;
        }

        public bool ContainsKey(string key)
        {
            lock (fileLock)
                return Read(FilePath).ContainsKey(key);
        }

        public void Set(string key, char type, string value)
        {
            lock (fileLock)
            {
                var path = FilePath;
                var entries = Read(path);
                entries[key] = new Entry(type, value);
                Write(path, entries);
            }
        }

        public bool Remove(string key)
        {
            lock (fileLock)
            {
                var path = FilePath;
                var entries = Read(path);
                if (!entries.Remove(key))
                    return false;
                Write(path, entries);
                return true;
            }
        }

        readonly struct Entry
        {
            public Entry(char type, string value)
            {
                Type = type;
                Value = value;
            }

            public char Type { get; }
            public string Value { get; }
        }

        static Dictionary<string, Entry> Read(string path)
        {
            var entries = new Dictionary<string, Entry>(StringComparer.Ordinal);
            if (!File.Exists(path))
                return entries;
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3 || parts[1].Length != 1)
                    continue;
                entries[Unescape(parts[0])] = new Entry(parts[1][0], Unescape(parts[2]));
            }
            return entries;
        }

        static void Write(string path, Dictionary<string, Entry> entries)
        {
            var text = new StringBuilder();
            foreach (var pair in entries)
                text.Append(Escape(pair.Key)).Append('\t').Append(pair.Value.Type).Append('\t').Append(Escape(pair.Value.Value)).Append('\n');

            // Written beside the file and then swapped in, so a reader never sees half a file.
            var temp = path + ".tmp";
            File.WriteAllText(temp, text.ToString(), new UTF8Encoding(false));
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }

        static string Escape(string text)
        {
            var result = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                    case '\\': result.Append("\\\\"); break;
                    case '\t': result.Append("\\t"); break;
                    case '\n': result.Append("\\n"); break;
                    case '\r': result.Append("\\r"); break;
                    default: result.Append(c); break;
                }
            }
            return result.ToString();
        }

        static string Unescape(string text)
        {
            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    result.Append(c);
                    continue;
                }
                var next = text[++i];
                switch (next)
                {
                    case 't': result.Append('\t'); break;
                    case 'n': result.Append('\n'); break;
                    case 'r': result.Append('\r'); break;
                    default: result.Append(next); break;
                }
            }
            return result.ToString();
        }
    }
}
