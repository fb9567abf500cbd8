// Stand-in for IceLib's people classes: the session user's attributes in the stand-in server's user
// directory (users.xml), and the licence server, which refuses every licence.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.StandIn;

namespace PELMEDEX.IceLib.People
{
    public class PeopleManager
    {
        private PeopleManager(Session session)
        {
            Session = session;
        }

        public Session Session { get; private set; }

        public static PeopleManager GetInstance(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            return new PeopleManager(session);
        }
    }

    public class WatchedAttributesEventArgs : EventArgs
    {
    }

    public class UserSettings
    {
        private readonly PeopleManager _peopleManager;
        private readonly List<string> _watched = new List<string>();

        public UserSettings(PeopleManager peopleManager)
        {
            if (peopleManager == null)
            {
                throw new ArgumentNullException("peopleManager");
            }
            _peopleManager = peopleManager;
        }

        public event EventHandler<WatchedAttributesEventArgs> WatchedAttributesChanged;

        /// <summary>Watches the named attributes of the session user; a null name is refused.</summary>
        public void StartWatching(string[] attributeNames)
        {
            _peopleManager.Session.EnsureConnected();
            foreach (string name in attributeNames)
            {
                if (name == null)
                {
                    throw new ArgumentNullException("attributeNames", "An attribute name is null.");
                }
            }
            lock (_watched)
            {
                _watched.AddRange(attributeNames);
            }
        }

        public void StopWatchingAsync(AsyncCompletedEventHandler completedCallback, object userState)
        {
            lock (_watched)
            {
                _watched.Clear();
            }
            ThreadPool.QueueUserWorkItem(state =>
            {
                if (completedCallback != null)
                {
                    completedCallback(this, new AsyncCompletedEventArgs(null, false, userState));
                }
            });
        }

        /// <summary>The attribute's value in the user directory; only watched attributes can be read.</summary>
        public string GetAttributeAsString(string attributeName)
        {
            lock (_watched)
            {
                if (!_watched.Contains(attributeName))
                {
                    throw new InvalidOperationException("The attribute " + attributeName + " is not watched.");
                }
            }
            string value;
            return Server.GetUserAttributes(_peopleManager.Session.UserId).TryGetValue(attributeName, out value) ? value : String.Empty;
        }
    }

    public class LicenseRequest
    {
        public LicenseRequest(string licenseName)
        {
            LicenseName = licenseName;
        }

        public string LicenseName { get; private set; }
    }

    /// <summary>The licence server stand-in: it refuses every licence.</summary>
    public class LicenseManagement
    {
        private readonly PeopleManager _peopleManager;

        public LicenseManagement(PeopleManager peopleManager)
        {
            _peopleManager = peopleManager;
        }

        public ReadOnlyCollection<bool> LicenseOperation(IEnumerable<LicenseRequest> requests)
        {
            _peopleManager.Session.EnsureConnected();
            List<bool> granted = new List<bool>();
            foreach (LicenseRequest request in requests)
            {
                granted.Add(false);
            }
            return granted.AsReadOnly();
        }
    }
}
