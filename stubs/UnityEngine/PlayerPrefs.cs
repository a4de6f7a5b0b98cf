// Stand-in for Unity's PlayerPrefs: small values kept in a JSON file under persistentDataPath.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string file { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
        static Dictionary<string, object> all
        {
            get
            {
                if (values == null)
                    values = (File.Exists(file) ? MiniJSON.Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
                return values;
            }
        }
        public static float GetFloat(string key, float defaultValue = 0f) { object v; return all.TryGetValue(key, out v) ? System.Convert.ToSingle(v) : defaultValue; }
        public static void SetFloat(string key, float value) { all[key] = (double)value; }
        public static void Save() { Directory.CreateDirectory(Application.persistentDataPath); File.WriteAllText(file, MiniJSON.Json.Serialize(all)); }
        /// <summary>Forgets what was read, so the next read comes from the file (a restart).</summary>
        public static void Reload() { values = null; }
    }
}
