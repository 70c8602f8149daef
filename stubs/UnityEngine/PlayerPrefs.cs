// Stand-in of the engine's PlayerPrefs: a working replacement that keeps int values in <Application.persistentDataPath>/PlayerPrefs.txt as "key=value" lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";

        private static readonly object Sync = new object();
        private static Dictionary<string, int> values;
        // The persistentDataPath the cache was loaded from; a different path means another store.
        private static string loadedFrom;

        public static bool HasKey(string key)
        {
            lock (Sync)
            {
                return Cache().ContainsKey(key);
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (Sync)
            {
                int value;
                return Cache().TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static void SetInt(string key, int value)
        {
            lock (Sync)
            {
                Cache()[key] = value;
                // Each change is written to the file at once here, while Unity keeps changes in
                // memory until Save is called or the program quits.
                Write();
            }
        }

        public static void Save()
        {
            lock (Sync)
            {
                Cache();
                Write();
            }
        }

        /// <summary>
        /// As at the start of a program: the file is read again on next use.
        /// </summary>
        internal static void Reset()
        {
            lock (Sync)
            {
                values = null;
            }
        }

        // Called under the lock. Loads the file on first use and whenever persistentDataPath changed.
        private static Dictionary<string, int> Cache()
        {
            string dir = Application.persistentDataPath;
            if (values != null && string.Equals(dir, loadedFrom, StringComparison.Ordinal))
            {
                return values;
            }
            values = new Dictionary<string, int>(StringComparer.Ordinal);
            loadedFrom = dir;
            string path = FilePath(dir);
            if (path == null || !File.Exists(path))
            {
                return values;
            }
            try
            {
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    int eq = line.LastIndexOf('=');
                    if (eq <= 0)
                    {
                        continue;
                    }
                    int value;
                    if (int.TryParse(line.Substring(eq + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    {
                        values[line.Substring(0, eq)] = value;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return values;
        }

        // Called under the lock, after Cache(). Writes the whole store; like the engine, failures are not thrown.
        private static void Write()
        {
            string path = FilePath(loadedFrom);
            if (path == null)
            {
                return;
            }
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, int> pair in values)
            {
                sb.Append(pair.Key).Append('=').Append(pair.Value.ToString(CultureInfo.InvariantCulture)).Append('\n');
            }
            try
            {
                Directory.CreateDirectory(loadedFrom);
                string temp = path + "." + Environment.ProcessId.ToString(CultureInfo.InvariantCulture) + ".tmp";
                File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
                File.Move(temp, path, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static string FilePath(string dir)
        {
            return string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, FileName);
        }
    }
}
