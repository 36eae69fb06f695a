/*
 * Keeps one shared settings object that is loaded lazily from a JSON file at Constants.ConfigPath
 * and written back by Save. Instance reads the file only on first access, and later changes stay
 * in memory until Save runs.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace iPress.Services
{
    public class Settings
    {
        private static Settings _instance;
        public static Settings Instance
        {
            get
            {
                if (_instance == null)
                {
                    // A missing, empty, unreadable or malformed config file falls back to default
                    // settings instead of failing.
                    try
                    {
                        _instance = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Constants.ConfigPath, Encoding.UTF8)) ?? new Settings();
                    }
                    catch (Exception)
                    {
                        _instance = new Settings();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Serializes the shared instance, loading it first if nothing has read it yet. Any
        /// serialization or write error is swallowed without notice.
        /// </summary>
        public static void Save()
        {
            try
            {
                string jsonText = JsonConvert.SerializeObject(Instance);
                File.WriteAllText(Constants.ConfigPath, jsonText, Encoding.UTF8);
            }
            catch (Exception)
            {
            }
        }
        public string RunVersion { get; set; }
        public string Language { get; set; }
        public bool SyncAllForce { get; set; }
        /// <summary>
        /// The default also holds when the file lacks this field, since Json.NET leaves absent
        /// properties at their initializer values.
        /// </summary>
        public string PresureUnit { get; set; } = "Bar";
        public string LoginName { get; set; }
        public string LoginPassword { get; set; }
        public bool AllowPrivacy { get; set; }

    }
}
