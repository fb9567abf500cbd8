// Stand-in for the host framework's availability rules of commands and content groups: by active
// content group, by connection state, and by licence (asked of the licence server, which refuses).
using System;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Connection;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.People;

namespace PELMEDEX.Cafe.Host
{
    internal abstract class AvailabilityBehavior : ICommandBehavior, IContentGroupBehavior
    {
        public event EventHandler AvailabilityChanged;

        public abstract bool IsAvailable { get; }

        protected void OnAvailabilityChanged()
        {
            EventHandler handler = AvailabilityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected static Session HostSession
        {
            get
            {
                IICSessionService sessionService = ServicesManager.Get<IICSessionService>();
                return sessionService == null ? null : sessionService.Session;
            }
        }
    }

    internal sealed class ActiveContentGroupBehavior : AvailabilityBehavior
    {
        private readonly string _contentGroupId;
        private readonly IContentSpaceService _contentSpace = ServicesManager.Get<IContentSpaceService>(true);

        public ActiveContentGroupBehavior(string contentGroupId)
        {
            _contentGroupId = contentGroupId;
            _contentSpace.ContentGroupActivated += (sender, e) => OnAvailabilityChanged();
        }

        public override bool IsAvailable
        {
            get
            {
                IContentGroup active = _contentSpace.ActiveContentGroup;
                return active != null && active.Id == _contentGroupId;
            }
        }
    }

    internal sealed class ConnectedBehavior : AvailabilityBehavior
    {
        private readonly Session _session = HostSession;

        public ConnectedBehavior()
        {
            if (_session != null)
            {
                _session.ConnectionStateChanged += (sender, e) => OnAvailabilityChanged();
            }
        }

        public override bool IsAvailable
        {
            get { return _session != null && _session.ConnectionState == ConnectionState.Up; }
        }
    }

    /// <summary>Asks the licence server for the licence whenever the session comes up; without a grant it is unavailable.</summary>
    internal sealed class LicenseBehavior : AvailabilityBehavior
    {
        private readonly string _license;
        private readonly Session _session = HostSession;
        private volatile bool _granted;

        public LicenseBehavior(string license)
        {
            _license = license;
            if (_session != null)
            {
                _session.ConnectionStateChanged += (sender, e) =>
                {
                    _granted = Ask();
                    OnAvailabilityChanged();
                };
                _granted = Ask();
            }
        }

        public override bool IsAvailable
        {
            get { return _granted; }
        }

        private bool Ask()
        {
            if (_session.ConnectionState != ConnectionState.Up)
            {
                return false;
            }
            LicenseManagement licenses = new LicenseManagement(PeopleManager.GetInstance(_session));
            bool granted = licenses.LicenseOperation(new[] { new LicenseRequest(_license) })[0];
            CafeTracing.Topic.status("Licence {}: {}", _license, granted ? "granted" : "refused");
            return granted;
        }
    }
}
