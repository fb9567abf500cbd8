// Stand-in for the fax desktop client's connection manager: it opens the client's one IceLib session to
// the stand-in server and tells its subscribers about it: NewConn on a new connection, ConnDown and ConnUp
// when the session goes down or up again, ConnKilled when the connection is torn down. The document
// language comes from the setting PELMEDEX_LANGUAGE (an environment variable), by default the current UI
// culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using PELMEDEX.IceLib.Connection;

namespace PELMEDEX.ThinFax.Desktop
{
    public interface IConnManagerCallback
    {
        void NewConn();
        void ConnKilled();
        void ConnDown();
        void ConnUp();
    }

    public class DocumentSettings
    {
        public string Language
        {
            get
            {
                string language = Environment.GetEnvironmentVariable("PELMEDEX_LANGUAGE");
                return String.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture.Name : language;
            }
        }
    }

    public static class ConnManager
    {
        private static readonly object _lock = new object();
        private static readonly List<IConnManagerCallback> _subscribers = new List<IConnManagerCallback>();
        private static readonly DocumentSettings _docSettings = new DocumentSettings();
        private static Session _session;

        public static Session IceLibSession
        {
            get { lock (_lock) { return _session; } }
        }

        public static DocumentSettings DocSettings
        {
            get { return _docSettings; }
        }

        public static void Subscribe(IConnManagerCallback callback)
        {
            lock (_lock)
            {
                _subscribers.Add(callback);
            }
        }

        /// <summary>Opens a new session for the settings' user and machine, then calls NewConn.</summary>
        public static void Connect()
        {
            Session session = new Session();
            lock (_lock)
            {
                if (_session != null)
                {
                    throw new InvalidOperationException("A connection is already open.");
                }
                session.Connect();
                _session = session;
            }
            session.ConnectionStateChanged += SessionConnectionStateChanged;
            Notify(callback => callback.NewConn());
        }

        /// <summary>Tears the connection down: closes the session, then calls ConnKilled.</summary>
        public static void Disconnect()
        {
            Session session;
            lock (_lock)
            {
                session = _session;
                _session = null;
            }
            if (session == null)
            {
                return;
            }
            session.ConnectionStateChanged -= SessionConnectionStateChanged;
            session.Disconnect();
            Notify(callback => callback.ConnKilled());
        }

        private static void SessionConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.State == ConnectionState.Up)
            {
                Notify(callback => callback.ConnUp());
            }
            else
            {
                Notify(callback => callback.ConnDown());
            }
        }

        private static void Notify(Action<IConnManagerCallback> call)
        {
            IConnManagerCallback[] subscribers;
            lock (_lock)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (IConnManagerCallback subscriber in subscribers)
            {
                call(subscriber);
            }
        }
    }
}
