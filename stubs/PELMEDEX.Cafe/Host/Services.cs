// Stand-in for the host framework's application, session, status bar and persistence services. The
// profile values live in the file that the setting PELMEDEX_CAFE_PROFILE (an environment variable)
// names, by default PELMEDEX/Cafe/profile.xml under the user's local application data.
using System;
using System.Collections.Generic;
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
        private readonly object _lock = new object();
        private readonly List<Progress> _progress = new List<Progress>();
        private string _message = String.Empty;
        private Image _image;
        private string _toolTip;

        /// <summary>Raised when the message or a progress changes; possibly on another thread than the shell's.</summary>
        public event EventHandler Changed;

        public string Message
        {
            get { lock (_lock) { return _message; } }
        }

        public Image Image
        {
            get { lock (_lock) { return _image; } }
        }

        public string ToolTip
        {
            get { lock (_lock) { return _toolTip; } }
        }

        /// <summary>The progress shown last that is not stopped; null when there is none.</summary>
        public Progress CurrentProgress
        {
            get { lock (_lock) { return _progress.LastOrDefault(); } }
        }

        public void ShowMessage(string message, Image image, string toolTip)
        {
            lock (_lock)
            {
                _message = message ?? String.Empty;
                _image = image;
                _toolTip = toolTip;
            }
            OnChanged();
        }

        public void ShowProgress(string correlationId, string message, int value, int maximum)
        {
            lock (_lock)
            {
                _progress.RemoveAll(progress => progress.CorrelationId == correlationId);
                _progress.Add(new Progress(correlationId, message, value, maximum));
            }
            OnChanged();
        }

        public void StopProgress(string correlationId)
        {
            lock (_lock)
            {
                _progress.RemoveAll(progress => progress.CorrelationId == correlationId);
            }
            OnChanged();
        }

        private void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public sealed class Progress
        {
            internal Progress(string correlationId, string message, int value, int maximum)
            {
                CorrelationId = correlationId;
                Message = message;
                Value = value;
                Maximum = maximum;
            }

            public string CorrelationId { get; private set; }

            public string Message { get; private set; }

            public int Value { get; private set; }

            public int Maximum { get; private set; }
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
