using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GarvoNia.Common
{
    /// <summary>
    /// The settings, kept in config.json in the data folder, and the INI files beside it.
    /// </summary>
    public class Config
    {
        private static Config _instance;

        public static Config Instance()
        {
            if (_instance == null)
            {
                _instance = new Config();
            }
            return _instance;
        }

        /// <summary>
        /// The value of each key that was never set.
        /// </summary>
        private static readonly Dictionary<string, object> s_defaults = new Dictionary<string, object>
        {
            { "open_render", true },
            { "first_open", true },
            { "startup", false },
            { "autoturn", true },
            { "optimize", true },
            { "optimize_notify", true },
            { "recent", "" },
            { "last_day", 0 },
        };

        private readonly string m_path = MHCommon.InitWallPaperTempPath + "config.json";
        private Dictionary<string, object> m_values;

        private Config()
        {
            try
            {
                m_values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(m_path));
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("read config fail: " + ex.Message);
            }
            if (m_values == null)
            {
                m_values = new Dictionary<string, object>();
            }
        }

        private T GetValue<T>(string key)
        {
            object value;
            if (m_values.TryGetValue(key, out value) || s_defaults.TryGetValue(key, out value))
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            return default(T);
        }

        private void SetValue(string key, object value)
        {
            m_values[key] = value;
            ConfigClose();
        }

        public bool GetBoolValue(string key)
        {
            return GetValue<bool>(key);
        }

        public void SetBoolValue(string key, bool value)
        {
            SetValue(key, value);
        }

        public int GetIntValue(string key)
        {
            return GetValue<int>(key);
        }

        public void SetIntValue(string key, int value)
        {
            SetValue(key, value);
        }

        public string GetStringValue(string key)
        {
            return GetValue<string>(key);
        }

        public void SetStringValue(string key, string value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// The last resource URL set from a resource card.
        /// </summary>
        public void SetWallPaperRes(string url)
        {
            SetStringValue("wallpaper_res", url);
        }

        /// <summary>
        /// Writes the settings to disk.
        /// </summary>
        public void ConfigClose()
        {
            try
            {
                Directory.CreateDirectory(MHCommon.InitWallPaperTempPath);
                File.WriteAllText(m_path, JsonConvert.SerializeObject(m_values, Formatting.Indented));
            }
            catch (Exception ex)
            {
                LogWriter.LogWrite("save config fail: " + ex.Message);
            }
        }

        /// <summary>
        /// The index of key's line in [section], -1 when missing; sectionEnd is the line after the
        /// section, -1 when the section is missing. Lines before any header form the section "".
        /// </summary>
        private static int FindIniKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            string current = "";
            sectionEnd = -1;
            for (int i = 0; i < lines.Count; ++i)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else
                {
                    int eq = line.IndexOf('=');
                    if (current == section && eq > 0 && line.Substring(0, eq).Trim() == key)
                    {
                        return i;
                    }
                }
                if (current == section)
                {
                    sectionEnd = i + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reads key of [section] from file in the data folder, def when the file, section or key is missing.
        /// </summary>
        public string ReadIniString(string section, string key, string def, string file)
        {
            string path = MHCommon.InitWallPaperTempPath + file;
            if (!File.Exists(path))
            {
                return def;
            }
            List<string> lines = new List<string>(File.ReadAllLines(path));
            int sectionEnd;
            int index = FindIniKey(lines, section, key, out sectionEnd);
            return index < 0 ? def : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Sets key of [section] in file in the data folder, adding the section or the key when missing.
        /// </summary>
        public void WriteIniString(string section, string key, string value, string file)
        {
            string path = MHCommon.InitWallPaperTempPath + file;
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int sectionEnd;
            int index = FindIniKey(lines, section, key, out sectionEnd);
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else
            {
                if (sectionEnd < 0)
                {
                    lines.Add("[" + section + "]");
                    sectionEnd = lines.Count;
                }
                lines.Insert(sectionEnd, key + "=" + value);
            }
            Directory.CreateDirectory(MHCommon.InitWallPaperTempPath);
            File.WriteAllLines(path, lines);
        }
    }
}
