// Stand-in for the host framework's start-up: it builds and registers the services, lets modules
// initialize, raises ApplicationStarted and runs the shell.
using System;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Connection;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Modules;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Interface.Persistence;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Cafe.Shell;
using PELMEDEX.IceLib.Connection;

namespace PELMEDEX.Cafe.Host
{
    public sealed class CafeHost
    {
        private bool _started;

        private CafeHost(Session session)
        {
            Application = new ApplicationService();
            SessionService = new ICSessionService(session);
            StatusReporting = new StatusReportingService();
            Persistence = new PersistenceService();
            CommandManager = new CommandManagerService();
            ContentSpace = new ContentSpaceService();
            Navigation = new NavigationService();
        }

        public ApplicationService Application { get; private set; }

        public ICSessionService SessionService { get; private set; }

        public StatusReportingService StatusReporting { get; private set; }

        public PersistenceService Persistence { get; private set; }

        public CommandManagerService CommandManager { get; private set; }

        public ContentSpaceService ContentSpace { get; private set; }

        public NavigationService Navigation { get; private set; }

        /// <summary>Builds the host's services for the session and registers them with ServicesManager.</summary>
        public static CafeHost Create(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            CafeTracing.Init();
            CafeHost host = new CafeHost(session);
            ServicesManager.Add<IApplicationService>(host.Application);
            ServicesManager.Add<IICSessionService>(host.SessionService);
            ServicesManager.Add<IStatusReportingService>(host.StatusReporting);
            ServicesManager.Add<IPersistenceService>(host.Persistence);
            ServicesManager.Add<ICommandManagerService>(host.CommandManager);
            ServicesManager.Add<IContentSpaceService>(host.ContentSpace);
            ServicesManager.Add<INavigationService>(host.Navigation);
            return host;
        }

        public void InitializeModule(ICafeModuleInitializer module)
        {
            CafeTracing.Topic.status("Initializing module {}", module.GetType().FullName);
            module.Initialize();
        }

        /// <summary>Raises ApplicationStarted (once), then activates the first available content group.</summary>
        public void Start()
        {
            if (_started)
            {
                return;
            }
            _started = true;
            Application.OnStarted();
            ContentSpace.ActivateFirstAvailable();
        }

        /// <summary>Shows the shell and runs the message loop until it closes; Start runs once the shell is shown.</summary>
        public void Run()
        {
            using (ShellForm shell = new ShellForm(this))
            {
                shell.Shown += (sender, e) => Start();
                System.Windows.Forms.Application.Run(shell);
            }
        }
    }
}
