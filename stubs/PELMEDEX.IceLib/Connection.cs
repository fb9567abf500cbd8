// Stand-in for IceLib's connection classes: a session of one user on one machine with the in-process
// stand-in server (Server.cs). The user and the machine come from the settings PELMEDEX_USER and
// PELMEDEX_MACHINE (environment variables), by default the logged-on user and this computer.
using System;

namespace PELMEDEX.IceLib.Connection
{
    public enum ConnectionState
    {
        None,
        Up,
        Down
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState state)
        {
            State = state;
        }

        public ConnectionState State { get; private set; }
    }

    public class SessionSettings
    {
        internal SessionSettings(string machineName)
        {
            MachineName = machineName;
        }

        public string MachineName { get; private set; }
    }

    public class Session
    {
        private readonly object _lock = new object();
        private ConnectionState _state = ConnectionState.None;

        public Session()
            : this(Setting("PELMEDEX_USER", Environment.UserName), Setting("PELMEDEX_MACHINE", Environment.MachineName))
        {
        }

        public Session(string userId, string machineName)
        {
            UserId = userId;
            MachineName = machineName;
        }

        private static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return String.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        public string UserId { get; private set; }

        internal string MachineName { get; private set; }

        public ConnectionState ConnectionState
        {
            get { lock (_lock) { return _state; } }
        }

        public SessionSettings GetSessionSettings()
        {
            return new SessionSettings(MachineName);
        }

        /// <summary>Connects to the stand-in server; raises ConnectionStateChanged with Up.</summary>
        public void Connect()
        {
            SetState(ConnectionState.Up);
        }

        /// <summary>Drops the connection; raises ConnectionStateChanged with Down.</summary>
        public void Disconnect()
        {
            SetState(ConnectionState.Down);
        }

        /// <summary>Throws unless the session is connected; every server call goes through it.</summary>
        public void EnsureConnected()
        {
            if (ConnectionState != ConnectionState.Up)
            {
                throw new InvalidOperationException("The session is not connected to the server.");
            }
        }

        private void SetState(ConnectionState state)
        {
            lock (_lock)
            {
                if (_state == state)
                {
                    return;
                }
                _state = state;
            }
            EventHandler<ConnectionStateChangedEventArgs> handler = ConnectionStateChanged;
            if (handler != null)
            {
                handler(this, new ConnectionStateChangedEventArgs(state));
            }
        }
    }
}

namespace PELMEDEX.IceLib
{
    /// <summary>Holds the namespaces that the parts import and take nothing from.</summary>
    internal static class NamespaceMarker { }
}

namespace PELMEDEX.IceLib.Internal { internal static class NamespaceMarker { } }
namespace PELMEDEX.IceLib.Interactions { internal static class NamespaceMarker { } }
namespace PELMEDEX.IceLib.Interactions.SimpleObjects { internal static class NamespaceMarker { } }
namespace PELMEDEX.IceLib.People.Configuration.Settings { internal static class NamespaceMarker { } }
