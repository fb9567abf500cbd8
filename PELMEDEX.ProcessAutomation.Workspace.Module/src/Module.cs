/*
 * Entry point the host calls to start the workspace module. It makes sure the UI synchronization
 * context resolver is initialized, then creates a ModuleController and runs its registrations.
 * Trace messages mark the start and end of the call.
 */
#region usings

using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using PELMEDEX.Cafe.Interface.Application.Availability;
using PELMEDEX.Cafe.Interface.Application.Availability.Scope;
using PELMEDEX.Cafe.Interface.Application.Availability.Entity;
using PELMEDEX.Cafe.Interface.Access;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Collections;
using PELMEDEX.Cafe.Interface.Command;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Modules;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Client.Resources;
using PELMEDEX.ProcessAutomation.DataTypes.Commands;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.Cafe.Interface.Connection;
using PELMEDEX.Cafe.Interface.Session;

#endregion

namespace PELMEDEX.ProcessAutomation.Workspace
{
	public class Module : ICafeModuleInitializer
	{
		private ModuleController _moduleController;

		//our entry point for our module
		public void Initialize()
		{
		    TraceTopics.Workspace.always("Workspace initialize called");
			
			// set our sync context
			if (!UISyncContextResolver.IsInitialized)
			{
				// The IsInitialized check lets a resolver that was already set up be reused rather
				// than initialized a second time.
				UISyncContextResolver.Initialize();
			}

			// The controller is held in a field for the lifetime of this initializer.
			_moduleController = new ModuleController();
			_moduleController.Run();

            TraceTopics.Workspace.always("Workspace initialize finished.");
		}
    }
}
