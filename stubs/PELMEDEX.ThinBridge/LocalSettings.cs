// Stand-in for the bridge client's local settings: the user's key/value store on this computer, an XML
// file that the setting PELMEDEX_LOCAL_SETTINGS (an environment variable) names, by default
// PELMEDEX\LocalSettings.xml under the user's local application data.
using System;
using System.IO;
using System.Xml;

namespace PELMEDEX.ThinBridge
{
    public static class LocalSettings
    {
        private static readonly object _lock = new object();

        private static string FilePath
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("PELMEDEX_LOCAL_SETTINGS");
                return String.IsNullOrEmpty(file)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELMEDEX", "LocalSettings.xml")
                    : file;
            }
        }

        private static XmlDocument Load(string path)
        {
            XmlDocument document = new XmlDocument();
            if (File.Exists(path))
            {
                document.Load(path);
            }
            else
            {
                document.AppendChild(document.CreateElement("settings"));
            }
            return document;
        }

        private static XmlElement Find(XmlDocument document, string key)
        {
            foreach (XmlElement setting in document.DocumentElement.SelectNodes("setting"))
            {
                if (setting.GetAttribute("key") == key)
                {
                    return setting;
                }
            }
            return null;
        }

        /// <summary>The value stored under the key, or defaultValue when there is none.</summary>
        public static string GetValue(string key, string defaultValue)
        {
            lock (_lock)
            {
                XmlElement setting = Find(Load(FilePath), key);
                return setting == null ? defaultValue : setting.InnerText;
            }
        }

        public static void SetValue(string key, string value)
        {
            lock (_lock)
            {
                string path = FilePath;
                XmlDocument document = Load(path);
                XmlElement setting = Find(document, key);
                if (setting == null)
                {
                    setting = document.CreateElement("setting");
                    setting.SetAttribute("key", key);
                    document.DocumentElement.AppendChild(setting);
                }
                setting.InnerText = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                document.Save(path);
            }
        }
    }
}
