// Stand-in for the server that IceLib sessions talk to: it runs inside the client's process and keeps
// its data in a folder that lasts across runs. The setting PELMEDEX_SERVER_DATA (an environment variable)
// names the folder, by default PELMEDEX\StandInServer under the user's local application data. On first
// use the folder gets the plain default data files that ship beside this assembly (StandInServerData).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PELMEDEX.IceLib.StandIn
{
    public static class Server
    {
        private static readonly object _lock = new object();

        public static object SyncRoot
        {
            get { return _lock; }
        }

        public static string DataFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PELMEDEX_SERVER_DATA");
                if (String.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELMEDEX", "StandInServer");
                }
                lock (_lock)
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    string defaults = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "StandInServerData");
                    if (Directory.Exists(defaults))
                    {
                        foreach (string file in Directory.GetFiles(defaults))
                        {
                            string target = Path.Combine(folder, Path.GetFileName(file));
                            if (!File.Exists(target))
                            {
                                File.Copy(file, target);
                            }
                        }
                    }
                }
                return folder;
            }
        }

        public static string PathOf(params string[] parts)
        {
            string path = DataFolder;
            foreach (string part in parts)
            {
                path = Path.Combine(path, part);
            }
            return path;
        }

        /// <summary>Loads an XML file of the data folder; null when the file is absent.</summary>
        public static XmlDocument LoadXml(string fileName)
        {
            lock (_lock)
            {
                string path = PathOf(fileName);
                if (!File.Exists(path))
                {
                    return null;
                }
                XmlDocument document = new XmlDocument();
                document.Load(path);
                return document;
            }
        }

        /// <summary>The user's entry in the server's user directory (users.xml); null for an unknown user.</summary>
        public static XmlElement FindUser(string userId)
        {
            XmlDocument users = LoadXml("users.xml");
            if (users == null || userId == null)
            {
                return null;
            }
            foreach (XmlElement user in users.DocumentElement.SelectNodes("user"))
            {
                if (String.Equals(user.GetAttribute("id"), userId, StringComparison.OrdinalIgnoreCase))
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>The user's attributes in the server's user directory.</summary>
        public static Dictionary<string, string> GetUserAttributes(string userId)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            XmlElement user = FindUser(userId);
            if (user != null)
            {
                foreach (XmlElement attribute in user.SelectNodes("attribute"))
                {
                    attributes[attribute.GetAttribute("name")] = attribute.InnerText;
                }
            }
            return attributes;
        }

        public static byte[] ReadFile(params string[] parts)
        {
            lock (_lock)
            {
                string path = PathOf(parts);
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
        }

        public static void WriteFile(byte[] data, params string[] parts)
        {
            lock (_lock)
            {
                string path = PathOf(parts);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data);
            }
        }
    }
}
