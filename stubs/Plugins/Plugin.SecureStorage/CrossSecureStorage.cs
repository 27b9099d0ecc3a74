// Stand-in for Plugin.SecureStorage: the phone's key store, where older versions of the app kept the credentials.
// Kept in a small JSON file beside the Application properties file (ixvorix.securestorage.json: one object, key -> string),
// so that it lasts from one start to the next; the app moves the credentials out of it and keeps the key of their AES store there.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Plugin.SecureStorage
{
    public class CrossSecureStorage
    {
        readonly object gate = new object();

        public static CrossSecureStorage Current { get; } = new CrossSecureStorage();

        static string FilePath
        {
            get
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(Application.PropertiesFile));
                return Path.Combine(dir, "ixvorix.securestorage.json");
            }
        }

        Dictionary<string, string> Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        void Save(Dictionary<string, string> values)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        /// <summary>
        /// Takes no default value, unlike Plugin.SecureStorage's GetValue(key, defaultValue), which
        /// returns that value for a missing key.
        /// </summary>
        public string GetValue(string key)
        {
            lock (gate)
            {
                string v;
                return Load().TryGetValue(key, out v) ? v : null;
            }
        }

        public bool SetValue(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
                return true;
            }
        }

        public bool HasKey(string key)
        {
            lock (gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public bool DeleteKey(string key)
        {
            lock (gate)
            {
                var values = Load();
                if (!values.Remove(key))
                {
                    return false;
                }
                Save(values);
                return true;
            }
        }
    }
}
