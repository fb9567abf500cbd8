// One connection of the fax client to the stand-in server, shared by the tests that need
// ConfigurationManager (a process-wide singleton). Every test starts on its own server data folder and
// local settings file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.StandIn;
using PELMEDEX.ThinBridge;
using PELMEDEX.ThinFax.Config;
using PELMEDEX.ThinFax.Desktop;
using Xunit;

namespace Enterprise.Tests.ThinFax
{
    [CollectionDefinition("ThinFax")]
    public sealed class ThinFaxCollection : ICollectionFixture<ThinFaxServer>
    {
    }

    public sealed class ThinFaxServer : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        public const string LocalStoreKey = "BridgeClientMessage.FaxUserConfiguration";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ThinFaxTests-" + Guid.NewGuid().ToString("N"));
        private int _run;

        public ThinFaxServer()
        {
            Environment.SetEnvironmentVariable("PELMEDEX_USER", "jdoe");
            Environment.SetEnvironmentVariable("PELMEDEX_LANGUAGE", "en-US");
            Environment.SetEnvironmentVariable("PELMEDEX_TRACE_FILE", Path.Combine(_root, "trace.log"));
            NewFolders();
            Config = ConfigurationManager.Instance;
            ConnManager.Connect();
            WaitForData();
        }

        public ConfigurationManager Config { get; private set; }

        /// <summary>
        /// Starts a test on new server data (the defaults changed by users and faxSettings, with the user's
        /// stored preferences given as name, value pairs) and an empty local store, and refreshes the cache.
        /// Edits an earlier test left unsaved are flushed away first.
        /// </summary>
        public void Start(Action<XmlDocument> users = null, Action<XmlDocument> faxSettings = null, params string[] preferences)
        {
            if (ConnManager.IceLibSession == null)
            {
                ConnManager.Connect();
                WaitForData();
            }
            NewFolders();
            Config.Flush();
            Assert.True(SpinWait.SpinUntil(() => Server.ReadFile("faxpreferences", "jdoe.xml") != null, Timeout));
            Edit("users.xml", users);
            Edit("faxsettings.xml", faxSettings);
            StringBuilder stored = new StringBuilder("<preferences>");
            for (int i = 0; i < preferences.Length; i += 2)
            {
                stored.AppendFormat("<preference name=\"{0}\" value=\"{1}\"/>", preferences[i], preferences[i + 1]);
            }
            Server.WriteFile(Encoding.UTF8.GetBytes(stored.Append("</preferences>").ToString()), "faxpreferences", "jdoe.xml");
            Refresh();
        }

        private void NewFolders()
        {
            string folder = Path.Combine(_root, (++_run).ToString());
            Environment.SetEnvironmentVariable("PELMEDEX_SERVER_DATA", Path.Combine(folder, "server"));
            Environment.SetEnvironmentVariable("PELMEDEX_LOCAL_SETTINGS", Path.Combine(folder, "local.xml"));
        }

        public static void Edit(string fileName, Action<XmlDocument> change)
        {
            if (change != null)
            {
                XmlDocument document = Server.LoadXml(fileName);
                change(document);
                document.Save(Server.PathOf(fileName));
            }
        }

        public static void SetReadOnly(XmlDocument users)
        {
            ((XmlElement)users.SelectSingleNode("users/user[@id='jdoe']")).SetAttribute("faxPreferencesReadOnly", "true");
        }

        public static void RemoveUser(XmlDocument users)
        {
            users.DocumentElement.RemoveChild(users.SelectSingleNode("users/user[@id='jdoe']"));
        }

        /// <summary>The session goes down and up again (ConnDown, ConnUp), and the cache reloads.</summary>
        public void Refresh()
        {
            Session session = ConnManager.IceLibSession;
            session.Disconnect();
            session.Connect();
            WaitForData();
        }

        public static void WaitForData()
        {
            Assert.True(ConfigurationManager.DataSyncCompleteEvent.WaitOne(Timeout));
        }

        /// <summary>Flushes, waits until landed tells the save arrived, then lets the flush end and refreshes.</summary>
        public void FlushAndWait(Func<bool> landed)
        {
            Config.Flush();
            Assert.True(SpinWait.SpinUntil(landed, Timeout));
            Refresh();
        }

        /// <summary>The user's preferences as the server holds them, read with message 332.</summary>
        public static Dictionary<string, string> ServerPreferences()
        {
            Session session = ConnManager.IceLibSession;
            NotifierReader reader = session.SendMessage(session.CreateMessage(332)).Payload.Reader;
            int result;
            string problem;
            string[] groups;
            StreamErrorInformation.ReadLastError(reader, out result, out problem, false, out groups);
            Assert.True(result >= 0, problem);
            Dictionary<string, string> preferences = new Dictionary<string, string>();
            for (uint count = reader.ReadUInt32(); count > 0; count--)
            {
                preferences.Add(reader.ReadString(), reader.ReadString());
            }
            return preferences;
        }

        public void Dispose()
        {
            ConnManager.Disconnect();
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
