// Stand-in for the host framework's application, session, status bar and persistence services. The
// profile values live in the file that the setting PELMEDEX_CAFE_PROFILE (an environment variable)
// names, by default PELMEDEX/Cafe/profile.xml under the user's local application data.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Connection;
using PELMEDEX.Cafe.Interface.Modules;
using PELMEDEX.Cafe.Interface.Persistence;
using PELMEDEX.IceLib.Connection;

namespace PELMEDEX.Cafe.Host
{
    public sealed class CafeModule : ICafeModule
    {
        internal CafeModule(string id, string title, string description, Icon icon)
        {
            Id = id;
            Title = title;
            Description = description;
            Icon = icon;
        }

        public string Id { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public Icon Icon { get; private set; }
    }

    public sealed class RegisteredModuleCollection : Registry<CafeModule>, IRegisteredModuleCollection
    {
        internal RegisteredModuleCollection()
            : base(module => module.Id)
        {
        }

        ICafeModule IRegisteredModuleCollection.this[string id]
        {
            get { return this[id]; }
        }

        public ICafeModule Register(string id, string title, string description, Icon icon)
        {
            return Add(new CafeModule(id, title, description, icon));
        }
    }

    public sealed class ApplicationService : IApplicationService
    {
        private readonly RegisteredModuleCollection _modules = new RegisteredModuleCollection();

        public event EventHandler ApplicationStarted;

        public event CancelEventHandler Closing;

        public RegisteredModuleCollection RegisteredModules
        {
            get { return _modules; }
        }

        IRegisteredModuleCollection IApplicationService.RegisteredModules
        {
            get { return _modules; }
        }

        internal void OnStarted()
        {
            EventHandler handler = ApplicationStarted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Asks the Closing handlers; false when one of them cancelled.</summary>
        public bool Close()
        {
            CancelEventArgs args = new CancelEventArgs();
            CancelEventHandler handler = Closing;
            if (handler != null)
            {
                handler(this, args);
            }
            return !args.Cancel;
        }
    }

    public sealed class ICSessionService : IICSessionService
    {
        internal ICSessionService(Session session)
        {
            Session = session;
        }

        public event CancelEventHandler LoggingOut;

        public Session Session { get; private set; }

        /// <summary>Asks the LoggingOut handlers, then disconnects the session; false when a handler cancelled.</summary>
        public bool LogOut()
        {
            CancelEventArgs args = new CancelEventArgs();
            CancelEventHandler handler = LoggingOut;
            if (handler != null)
            {
                handler(this, args);
            }
            if (args.Cancel)
            {
                return false;
            }
            Session.Disconnect();
            return true;
        }
    }

    public sealed class StatusReportingService : IStatusReportingService
    {
        private volatile string _statusText = String.Empty;

        /// <summary>Raised when the text changes; possibly on another thread than the shell's.</summary>
        public event EventHandler StatusTextChanged;

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value ?? String.Empty;
                EventHandler handler = StatusTextChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }

    public sealed class PersistenceService : IPersistenceService
    {
        private readonly object _lock = new object();

        public string ProfileFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("PELMEDEX_CAFE_PROFILE");
                return String.IsNullOrEmpty(file)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELMEDEX", "Cafe", "profile.xml")
                    : file;
            }
        }

        public void GetProfileValue(string section, string key, ref string value)
        {
            lock (_lock)
            {
                XElement entry = Find(Load(), section, key);
                if (entry != null)
                {
                    value = entry.Value;
                }
            }
        }

        public void PutProfileValue(ProfileLocation location, string section, string key, string value, PutProfileOption option)
        {
            lock (_lock)
            {
                XDocument profile = Load();
                XElement entry = Find(profile, section, key);
                if (entry == null)
                {
                    entry = new XElement("value", new XAttribute("section", section), new XAttribute("key", key));
                    profile.Root.Add(entry);
                }
                entry.Value = value ?? String.Empty;
                string file = ProfileFile;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                profile.Save(file);
            }
        }

        private XDocument Load()
        {
            string file = ProfileFile;
            return File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("profile"));
        }

        private static XElement Find(XDocument profile, string section, string key)
        {
            return profile.Root.Elements("value").FirstOrDefault(
                entry => (string)entry.Attribute("section") == section && (string)entry.Attribute("key") == key);
        }
    }
}
