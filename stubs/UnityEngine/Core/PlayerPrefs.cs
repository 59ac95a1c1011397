// Stand-in for UnityEngine.PlayerPrefs (Unity engine, not available here): ints and strings kept in memory, loaded
// lazily from persistentDataPath/PlayerPrefs.txt (again when the path changes) and written by Save.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
        private static string s_loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        public static bool HasKey(string key) { Load(); return s_values.ContainsKey(key); }
        public static void DeleteKey(string key) { Load(); s_values.Remove(key); }
        public static void DeleteAll() { Load(); s_values.Clear(); }
        public static void SetInt(string key, int value) { Load(); s_values[key] = value; }
        public static void SetString(string key, string value) { Load(); s_values[key] = value ?? ""; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            Load();
            object v;
            return s_values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            Load();
            object v;
            return s_values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void Save()
        {
            Load();
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in s_values)
            {
                sb.Append(kv.Value is int ? "i" : "s").Append('\t').Append(Escape(kv.Key)).Append('\t')
                  .Append(Escape(kv.Value is int ? ((int)kv.Value).ToString(System.Globalization.CultureInfo.InvariantCulture) : (string)kv.Value))
                  .Append('\n');
            }
            // The file is written only by Save in this stub, whereas Unity also writes its
            // preferences to disk by itself when the application quits.
            File.WriteAllText(FilePath, sb.ToString());
        }

        private static void Load()
        {
            string dir = Application.persistentDataPath;
            // A new Application.persistentDataPath drops the values held in memory, unsaved ones
            // too, and reads that folder's file instead; Unity's own preference store does not
            // follow persistentDataPath.
            if (s_loadedFrom == dir) return;
            s_loadedFrom = dir;
            s_values.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), value = Unescape(parts[2]);
                int i;
                if (parts[0] == "i" && int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i)) s_values[key] = i;
                else s_values[key] = value;
            }
        }

        /// <summary>Forget the unsaved values: the next access reads the file again.</summary>
        internal static void ResetState()
        {
            s_loadedFrom = null;
            s_values.Clear();
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
