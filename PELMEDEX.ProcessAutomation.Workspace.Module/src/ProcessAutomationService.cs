/*
 * Hosts the Process Automation design environment inside the Cafe application. The constructor
 * registers the designable object and data type services, loads dependent module assemblies and
 * initializes the shared environment with the session. Outside command-line mode it also
 * subscribes to connection changes and starts the task scheduler. Load then loads
 * designable-object modules, data types and the flow cache, and in design mode builds the
 * workspace and its configuration before calling Connect. Connect and Disconnect run Startup and
 * Shutdown through scheduled tasks, with _isConnected keeping either from running twice in a row.
 * The workspace is locked and loaded when the session comes up, and saved, unlocked and released
 * when it goes down.
 */
namespace PELMEDEX.ProcessAutomation.Workspace
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
    using Cafe = PELMEDEX.Cafe.Interface;
	using CafeCommands = PELMEDEX.Cafe.Interface.Commands.Standard;
	using System.Windows.Forms;
	using PELMEDEX.ProcessAutomation.Interface;
	using System.Reflection;
	using System.Net;
	using System.Security.Cryptography.X509Certificates;
	using PELMEDEX.Cafe.Interface.Commands;
	using PELMEDEX.ProcessAutomation.Core;
	using PELMEDEX.ProcessAutomation.DataTypes.Definitions;
    using PELMEDEX.ProcessAutomation.DataTypes;
    using PELMEDEX.ProcessAutomation.Base.Services;
    using PELMEDEX.ProcessAutomation.ConfigLayer;
    using IceLib.People;
    using System.Collections.ObjectModel;

	/// <summary>
	/// Implements IProcessAutomationService. Load must run after construction, because the
	/// workspace, its configuration and the status reporting service are only created there.
	/// </summary>
	internal class ProcessAutomationService : IProcessAutomationService
	{               
        /// <summary>
        /// Created in Load only outside command-line mode and null otherwise, so Workspace,
        /// InternalWorkspace and the menu handlers see null in that case.
        /// </summary>
        private Workspace _workspace;
        private readonly IDesignableObjectService _designableObjectService;
        private readonly ViewSettings _viewSettings = new ViewSettings("Process Automation");
        private INativeDataTypeDefinitionInitializer _nativeDataTypeInitializationService = null;
        private readonly Cafe.Application.IApplicationService _applicationService;
        private readonly Cafe.Application.IApplicationService _appService = Cafe.Services.ServicesManager.Get<Cafe.Application.IApplicationService>(false);
        /// <summary>
        /// Static and assigned in Load only in design mode; StatusReportingService returns null
        /// until then.
        /// </summary>
        private static Cafe.Application.IStatusReportingService _srs;
        /// <summary>
        /// Readonly and assigned only in the constructor when a session is given; with a null
        /// session it stays null, and Load skips it.
        /// </summary>
        private readonly FlowCache _flowCache;
        private bool _commandLineMode;
        /// <summary>
        /// Set after a Connect task has run and cleared by DisconnectImpl. Each task body checks it
        /// first, so a second Up event or a second Down event does nothing.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Holds the Export Template menu item that Startup adds for licensed template developers,
        /// so Shutdown can remove it and reset this field to null.
        /// </summary>
        private IMenuBarSiteItem _templateMenuItem;
        /// <summary>
        /// Resolved once, when the class is first used; Startup reads the Export Template command
        /// from it.
        /// </summary>
        private static ICommandManagerService _CMS = Cafe.Services.ServicesManager.Get(typeof(ICommandManagerService), false) as ICommandManagerService;
        
        /// <summary>
        /// Base list of assembly names without extension. GetDependentModules copies and extends
        /// it, then loads each entry as name + .dll.
        /// </summary>
        private static readonly string[] dependentDynamicModules = new string[] {
            "PELMEDEX.ProcessAutomation.Core"
            , "PELMEDEX.ProcessAutomation.Base"
            , "PELMEDEX.ProcessAutomation.DataTypes"
            , "PELMEDEX.ProcessAutomation.CustomDataTypes"
            , "PELMEDEX.ProcessAutomation.Forms.Controls"
            , "PELMEDEX.ProcessAutomation.Forms.DeviceIndependantWorkItems"
            , "PELMEDEX.ProcessAutomation.Workflow.Actions"
            , "PELMEDEX.ProcessAutomation.ActionDisplay"
            , "PELMEDEX.ProcessAutomation.Forms.Actions"
            , "PELMEDEX.ProcessAutomation.Forms.Main"
            , "PELMEDEX.ProcessAutomation.Interface"
            , "PELMEDEX.ProcessAutomation.Forms.Types"
            , "PELMEDEX.ProcessAutomation.Templates"
        };

		/// <summary>
		/// The order matters: the execution mode and the designable object service are set up
		/// before the environment initializes, and the session is assigned only after Initialize.
		/// </summary>
		public ProcessAutomationService(PELMEDEX.IceLib.Connection.Session session, bool commandLineMode)
		{
            TraceTopics.Workspace.status("Process Automation Service is being created, CommandLineMode={}", commandLineMode);
            _commandLineMode = commandLineMode;

            // Make sure Execution Mode is set up for design mode
            PELMEDEX.ProcessAutomation.Interop.DataBlobs.ExecutionMode.SetExecutionMode(
                PELMEDEX.ProcessAutomation.Interop.DataBlobs.eExecutionMode.emDESIGN);

            // register the designable object service before the environment is initialized
            DesignableObjectService doService = new DesignableObjectService(DesignableObjectServiceUsageMode.Consumer);
            doService.Mode = DesignableObjectMode.Design;
            // Runs before the service is registered. A dependent assembly that is found but fails
            // to load is rethrown, so the constructor fails.
            GetDependentModules(doService);
            
            Cafe.Services.ServicesManager.Add(typeof(IDesignableObjectService), doService);
            // The same instance is also handed to the static property on DoXmlHelper.
            DoXmlHelper.DesignableObjectService = doService;
            DataTypeService dtService = new DataTypeService();
            Cafe.Services.ServicesManager.Add(typeof(IDataTypeService), dtService);

            IProcessAutomationEnvironment environment = ProcessAutomationEnvironment.GetInstance();
            environment.Initialize();
            environment.Session = session;

            // Initializes the resolver at most once, even if the service is constructed more than
            // once.
            if (!UISyncContextResolver.IsInitialized)
            {
                UISyncContextResolver.Initialize();
            }

            _viewSettings.Load();

            // obtain singleton reference to design mode service
            _designableObjectService = ProcessAutomationEnvironment.GetInstance().DesignableObjectService;

            // ServicePointManager.CertificatePolicy is process-wide, so the policy class at the
            // end of this file handles certificate checks for every request made through
            // ServicePointManager.
            ServicePointManager.CertificatePolicy = new AcceptAllCertificatePolicy();

            // Only when session is not null
            if (session != null)
            {
                // Create and add our flow cache
                if (null == _flowCache)
                {
                    _flowCache = new FlowCache(session, this);
                }
                // Registered under both the interface and the concrete type, so callers can
                // resolve it either way.
                Cafe.Services.ServicesManager.Add<IFlowCache>(_flowCache);
                Cafe.Services.ServicesManager.Add<FlowCache>(_flowCache);
            }

            // In command-line mode no connection handler is attached and the task scheduler is not
            // started, so Disconnect calls with runNow false are dropped there.
            if (false == commandLineMode)
            {
                if (session != null)
                {
                    ProcessAutomationEnvironment.GetInstance().Session.ConnectionStateChanged += new EventHandler<PELMEDEX.IceLib.Connection.ConnectionStateChangedEventArgs>(SessionConnectionStateChanged);

                    // Get our associated Application Service.
                    _applicationService = (Cafe.Services.ServicesManager.Get(typeof(Cafe.Application.IApplicationService), true) as Cafe.Application.IApplicationService);
                    // Connect and Disconnect depend on the scheduler started here.
                    TaskScheduler.Start();
                }
                else
                {
                    TraceTopics.Workspace.error("Session is null");
                }
            }
            TraceTopics.Workspace.status("Process Automation Service is done being created");
		}

        /// <summary>
        /// Runs module loading, data type registration and flow cache loading in that order. In
        /// design mode it then creates the workspace and its configuration before Connect, because
        /// the scheduled Startup calls StartWatching on that configuration.
        /// </summary>
        public void Load()
        {
            TraceTopics.Workspace.status("Process Automation Service is loading");

            // LoadDesignableObjects fills this list through ref; if the service is missing, the
            // list stays null and no module is loaded.
            List<IProcessAutomationModule> modules = null;
            if (_designableObjectService != null)
                _designableObjectService.LoadDesignableObjects(ref modules);
            else
                TraceTopics.Workspace.error("Designable object service not available.  Unable to load designable objects.  :(");

            // Each loaded module receives this service in its Load call.
            if (null != modules)
                modules.ForEach(m => m.Load(this));

            if (false == _commandLineMode)
            {
                // Add commands to the command service for running within the workspace
                CommandManager.AddCommands();
            }

            // Register any user defined DataTypes for use in the workflow system
            ExpressionData.Build();

            // Create and load wrappers for native data types
            _nativeDataTypeInitializationService = Cafe.Services.ServicesManager.Get(typeof(INativeDataTypeDefinitionInitializer), false) as INativeDataTypeDefinitionInitializer;
            // A missing initializer is logged, and loading goes on without the native type
            // wrappers.
            if (_nativeDataTypeInitializationService != null)
                _nativeDataTypeInitializationService.InitializeNativeDataTypes();
            else
                TraceTopics.Workspace.error("Unable to get native data types initialization service.  Additional properties on native data types ( i.e. Mailbox on a User ) will not be available in the Designer.");

            // Null when no session was given to the constructor.
            if (_flowCache != null)
            {
                _flowCache.Load();
            }

            // Create and open workspace if this is design mode
            if (false == _commandLineMode)
            {
                // Requested with the required flag true, as the application service is in the
                // constructor.
                _srs = (PELMEDEX.Cafe.Interface.Services.ServicesManager.Get(typeof(Cafe.Application.IStatusReportingService), true) as Cafe.Application.IStatusReportingService);
                _workspace = new Workspace();

                // The configuration layer is bound to the current session and to the newly created
                // workspace.
                _workspacesConfig = Workspaces.Instance(ConfigLayerManager.GetInstance(ProcessAutomationEnvironment.GetInstance().Session), FlowItemType.Workspace, _workspace);

                Connect();
            }

            TraceTopics.Workspace.status("Process Automation Service is loaded");
        }

        /// <summary>
        /// Each read builds and sends a fresh license request for the template developer feature;
        /// the result is not cached.
        /// </summary>
        public bool IsTemplateDeveloper
        {
            get
            {
                List<LicenseRequest> requests = new List<LicenseRequest>();
                LicenseRequest lr = new LicenseRequest("I3_FEATURE_AUTOMATION_TEMPLATE_DEVELOPER");
                requests.Add(lr);
                ReadOnlyCollection<bool> responses;
                LicenseManagement lm = new LicenseManagement(PeopleManager.GetInstance(ProcessAutomationEnvironment.GetInstance().Session));
                
                responses = lm.LicenseOperation(requests);

                // Exactly one request was sent, so exactly one answer is expected; a null result
                // or one of the wrong size counts as unlicensed.
                if (responses == null || responses.Count != requests.Count)
                {
                    TraceTopics.Workspace.error("No response for license request: responses={}", responses);
                    return false;
                }

                bool isLicensed = responses[0];
                TraceTopics.Workspace.status("Got license info isLicensed={}, FEATURE={}", isLicensed, responses[0]);
                return isLicensed;
            }
        }

        /// <summary>
        /// Walks from ex itself down through InnerException. For example, if A wraps B, B wraps C,
        /// and only B implements IUserFriendlyException, B is returned. Returns null if nothing
        /// matches or ex is null.
        /// </summary>
        internal Exception FindFirstUserFriendlyExceptionInInnerExceptionPath(Exception ex)
        {
            for (Exception inner = ex; inner != null; inner = inner.InnerException)
            {
                IUserFriendlyException ufex = inner as IUserFriendlyException;
                if (ufex != null)
                {
                    return inner;
                }
            }

            return null;
        }

        
        #region IdeNewMenuItemHandler

        /// <summary>
        /// Handler for the New menu commands; the command name carries the type of workspace item
        /// to create.
        /// </summary>
        internal void OnNewObject(object sender, EventArgs args)
        {
            ICommandItem command = sender as ICommandItem;
            Workspace workspace = this.Workspace as Workspace;
            GuardTrace.ArgumentNotNull(command, "sender as IRegisteredView", 
            TraceTopics.Workspace);            
            GuardTrace.ArgumentNotNull(workspace, "IWorkspace as Workspace",
               TraceTopics.Workspace);

            // Creation happens only when both the command and the workspace are non-null.
            if (workspace != null && command != null)
            {
                // For a name such as New-Form, nameParts is {New, Form}, and Form is passed as the
                // item type.
                string[] nameParts = command.Name.Split('-');
                // The command name is expected as prefix-type. A name without '-' makes nameParts[1]
                // throw, and only the text between the first and second '-' is used.
                workspace.CreateNewWorkspaceItem(nameParts[1], null, true);
            }
        }

        /// <summary>
        /// Handler for the per-object Open commands; the object id follows the File_Open prefix in
        /// the command name.
        /// </summary>
        internal void OnOpen(object sender, EventArgs args)
        {
            ICommandItem menuItem = sender as ICommandItem;
            if (menuItem != null)
            {
                Workspace ws = this.Workspace as Workspace;
                if (ws != null)
                {
                    // The prefix is stripped by length only and never compared. With a prefix of 8
                    // characters and a name of 44, Substring(8, 36) yields the last 36 characters
                    // as the id.
                    int onOpenLength = Constants.Menus.File_Open.Length;
                    int endNameLength = menuItem.Name.Length - onOpenLength;
                    string name = menuItem.Name.Substring(onOpenLength, endNameLength);
                    // The id is resolved through the DesignableObjectService property, and the
                    // workspace is then asked to prompt before opening the definition.
                    IRevisionedDesignableObjectDefinition revDef = DesignableObjectService.GetRevisionedDefinitionById(name);
                    ws.PromptToOpen(revDef);
                }
            }
        }
        #endregion

        #region IProcessAutomationService Members
        
        /// <summary>
        /// Null in command-line mode and before Load.
        /// </summary>
        public IWorkspace Workspace
		{
			get{ return _workspace; }
		}
		
		public IDesignableObjectService DesignableObjectService
		{
			get{ return _designableObjectService; }
		}

		public Cafe.Application.IApplicationService ApplicationService
		{
			get{ return _applicationService; }
		}

		public Cafe.Application.IStatusReportingService StatusReportingService
		{
			get{ return _srs; }
		}

        #endregion

		internal Workspace InternalWorkspace {
            get { return _workspace; } 
        }

        private PELMEDEX.ProcessAutomation.ConfigLayer.Workspaces _workspacesConfig;
        /// <summary>
        /// Null until Load runs in design mode.
        /// </summary>
        internal Workspaces ConfigWorkspace
        {
            get
            {
                return _workspacesConfig;
            }
        }

        /// <summary>
        /// Only Down and Up are acted on; other states are just traced. Down passes
        /// disconnectSession false, so the session itself is left alone.
        /// </summary>
        private void SessionConnectionStateChanged(object sender, PELMEDEX.IceLib.Connection.ConnectionStateChangedEventArgs e)
        {
            TraceTopics.Workspace.status("Connection state changed to {}", e.State.ToString());

            if (e.State == PELMEDEX.IceLib.Connection.ConnectionState.Down)
            {
                Disconnect(false, string.Empty, false);
            }
            else if (e.State == PELMEDEX.IceLib.Connection.ConnectionState.Up)
            {
                Connect();
            }
        }

        /// <summary>
        /// The work runs as a scheduled task rather than inline, so Connect returns without waiting
        /// for Startup.
        /// </summary>
        internal void Connect()
        {
            Task task = new Task("Connect",
                    delegate(object param)
                    {
                        // Skips the work if an earlier Connect task already ran with no
                        // DisconnectImpl since.
                        if (_isConnected)
                        {
                            return;
                        }

                        try
                        {
                            // Loads the flow cache again, because DisconnectImpl unloads it on
                            // every disconnect.
                            _flowCache.Load();
                            Startup();
                        }
                        catch (Exception ex)
                        {
                            TraceTopics.Workspace.exception(ex);
                        }
                        finally
                        {
                            _isConnected = true;
                        }
                    },
                    true);
            TaskScheduler.Schedule(task);
        }

        /// <summary>
        /// With runNow true, DisconnectImpl runs on the calling thread and any exception is logged.
        /// Otherwise the work is queued, and if the scheduler was never started the request is
        /// dropped.
        /// </summary>
        internal void Disconnect(bool disconnectSession, string disconnectComputer, bool runNow)
        {
            if (runNow)
            {
                try
                {
                    DisconnectImpl(disconnectSession, disconnectComputer);
                }
                catch (Exception exception)
                {
                    TraceTopics.Workspace.exception(exception);
                }
            }
            else if (TaskScheduler.IsStarted)
            {
                // Exceptions inside the queued task are handled by the catch in DisconnectImpl.
                Task task = new Task("Disconnect", param => DisconnectImpl(disconnectSession, disconnectComputer), false);
                TaskScheduler.Schedule(task);
            }
        }

        /// <summary>
        /// Does nothing unless connected. The flag is cleared in finally, so a later Connect can
        /// run Startup again even if shutdown threw.
        /// </summary>
        private void DisconnectImpl(bool disconnectSession, string disconnectComputer)
        {
            if (!_isConnected)
            {
                return;
            }

            try
            {
                // The flow cache is unloaded before Shutdown saves and closes the workspace.
                _flowCache.UnLoad();
                // It does not hurt to call this here, in case we were disconnected by something outside the attendant
                Shutdown(disconnectSession, disconnectComputer);
            }
            catch (Exception ex)
            {
                TraceTopics.Workspace.exception(ex);
            }
            finally
            {
                _isConnected = false;
            }
        }

        /// <summary>
        /// Runs inside a WorkspaceTask that is disposed in finally; exceptions propagate to the
        /// Connect task, which logs them.
        /// </summary>
        private void Startup()
        {
            WorkspaceTask task = new WorkspaceTask("ProcessAutomationService.Startup");   
            try
            {
                // Configuration watching begins before the workspace is locked and loaded.
                _workspacesConfig.StartWatching();
                // The Export Template item is placed after the export menu item in a new group,
                // and it is kept so Shutdown can remove it.
                if (IsTemplateDeveloper) 
                {
                    IMenuBarSiteItem fileMenu = ((CafeCommands.CafeMenu)CafeMenus.File).SiteItem;
                    _templateMenuItem = fileMenu.Items.CreateMenuItem(
                        _CMS.Commands[Constants.Menus.Export_Template],
                        SitePosition.After(CommandManager.ExportMenuItem.Name),
                        SiteSeparator.BeginGroup);
                }

                // If the lock cannot be taken, the workspace is not loaded, and a session that is
                // up is disconnected instead.
                if (PELMEDEX.ProcessAutomation.Workspace.Workspace.LockWorkspace())  // lock before load...
                {
                    _workspace.Load();
                }
                else
                {
                    if ( ProcessAutomationEnvironment.GetInstance().TryGetSession( out PELMEDEX.IceLib.Connection.Session session )
                         && session.ConnectionState == IceLib.Connection.ConnectionState.Up)
                    {
                        session.Disconnect();            
                    }
                }
            }
            finally
            {
                if (task != null)
                {
                    task.Dispose();
                }
            }
        }

        /// <summary>
        /// Undoes Startup: it removes the template menu item, then saves, closes and unlocks the
        /// workspace only if the workspace was loaded.
        /// </summary>
        private void Shutdown(bool disconnectSession, string disconnectComputer)
        {
            WorkspaceTask task = new WorkspaceTask("ProcessAutomationService.Shutdown");
            try
            {
                if (_templateMenuItem != null)
                {
                    IMenuBarSiteItem fileMenu = ((CafeCommands.CafeMenu)CafeMenus.File).SiteItem;
                    fileMenu.Items.Remove(_templateMenuItem.Name);
                    _templateMenuItem = null;
                }

                if (_workspace.IsLoaded)
                {
                    _workspace.SaveAndClose();
                    _workspace.UnlockWorkspace();
                    
                    // The purge of weak event registrations runs between two full garbage
                    // collections.
                    GC.Collect();
                    PELMEDEX.WeakEvents.WeakEventManager.Purge();
                    GC.Collect();
                }

                // Only a caller passing disconnectSession true drops a session that is up and
                // shows the force-unlock status message naming disconnectComputer.
                // SessionConnectionStateChanged passes false, so a Down event never does this.
                if (disconnectSession && ProcessAutomationEnvironment.GetInstance().TryGetSession(out PELMEDEX.IceLib.Connection.Session session) 
                    && session.ConnectionState == IceLib.Connection.ConnectionState.Up)
                {
                    session.Disconnect();

                    StatusMessageHelper.ShowSimpleMessage(
                        string.Format(Properties.Resources.StatusBar_Item_Force_Unlock, disconnectComputer),
                        null, null);
                    
                }
            }
            finally
            {
                if (task != null)
                {
                    task.Dispose();
                }
            }
        }

        private static string GetFirstDesignableObjectName(IEnumerable<IDisposable> objects)
        {
            try
            {
                IDesignableObject designableObject = objects.FirstOrDefault(f => f is IDesignableObject) as IDesignableObject;
                if (designableObject != null)
                {
                    return designableObject.Name;
                }

                IDesignableObjectList designableObjectList = objects.FirstOrDefault(f => f is IDesignableObjectList) as IDesignableObjectList;
                if (designableObjectList != null && designableObjectList.Parent != null)
                {
                    string summary = "Parent: " + designableObjectList.Parent.Name;
                    if (designableObjectList.Count > 0)
                    {
                        summary += "[0]-" + designableObjectList[0].Name;
                    }

                    return summary;
                }
            }
            catch (Exception exception)
            {
                TraceTopics.Workspace.exception(exception);
            }

            return string.Empty;
        }

        #region Static Methods
        /// <summary>
        /// Stops the task scheduler first, then ends the Windows Forms message loops through
        /// Application.Exit.
        /// </summary>
        public void CleanupAndExit()
        {
            TaskScheduler.Stop();
            Application.Exit();
        }
        
        /// <summary>
        /// Loads the dependent module assemblies into the designable object service
        /// </summary>
        internal static void GetDependentModules( DesignableObjectService doService )
        {

            // Copies the static list, so the modules added below never change it across calls.
            List<string> depModList = new List<string>(dependentDynamicModules);
            List<string> args = new List<string>(Environment.GetCommandLineArgs());
            // Flag outcomes: -ipaonly adds Workspace.Module and Workflow.Main.Module, and
            // -iattonly adds Workspace.Module and Attendant.Module. Both flags add all three, and
            // neither flag adds Workspace.Module and Workflow.Main.Module.
            if (args.Contains("-ipaonly") || args.Contains("-iattonly")) //dev flags
            {
                depModList.Add("PELMEDEX.ProcessAutomation.Workspace.Module");

                if (args.Contains("-ipaonly"))
                    depModList.Add("PELMEDEX.ProcessAutomation.Workflow.Main.Module");

                if (args.Contains("-iattonly"))
                    depModList.Add("PELMEDEX.ProcessAutomation.Attendant.Module");
            }
            else
            {
                depModList.Add("PELMEDEX.ProcessAutomation.Workspace.Module");
                depModList.Add("PELMEDEX.ProcessAutomation.Workflow.Main.Module");
            }
            string path;
            foreach (string module in depModList)
            {
                try
                {
                    path = null;
                    path = GetFullPathForDependentModule(module + ".dll");
                    // An assembly that cannot be found is logged by GetFullPathForDependentModule
                    // and skipped; a load failure is logged and rethrown.
                    if ( !String.IsNullOrEmpty( path ) )
                    {
                        doService.Assemblies.Add( Assembly.LoadFrom( path ) );
                    }
                }
                catch (Exception exception)
                {
                    TraceTopics.Workspace.exception(exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Tries each default application path in order and returns the first full path whose file
        /// exists. For example, if the file is in both the second and the third path, the second
        /// wins. Returns null when no path matches.
        /// </summary>
        private static string GetFullPathForDependentModule(string filename)
        {
            var appPaths = PELMEDEX.Cafe.Library.PathUtilities.GetDefaultPaths();

            foreach (string appPath in appPaths)
            {
                var candidatePath = System.IO.Path.Combine(appPath, filename );
                var fullPath = PELMEDEX.Cafe.Library.PathUtilities.GetFullPathRelativeToMainAppDomain(candidatePath);
                
                if(System.IO.File.Exists(fullPath))
                {
                    return fullPath;
                }
            }

            TraceTopics.Workspace.error("Unable to locate the assembly '{}' in any of the app paths.", filename);
            return null;
        }
        #endregion Static Methods
    }
    /// <summary>
    /// Certificate policy that reports a certificate as acceptable only when the problem code
    /// passed in is zero.
    /// </summary>
    internal class AcceptAllCertificatePolicy : ICertificatePolicy
    {
        public bool CheckValidationResult(ServicePoint sPoint, X509Certificate cert, WebRequest wRequest, int certProb)
        {
            return certProb == 0;
        }
    }
}
