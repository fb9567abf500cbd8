// Starts the workspace module as its host does: the host's services for a session connected to the stand-in
// server, Module.Initialize, then the shell, which raises ApplicationStarted once it is shown.
using System;
using System.Windows.Forms;
using PELMEDEX.Cafe.Host;
using PELMEDEX.IceLib.Connection;

namespace ProcessAutomationHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Session session = new Session();
            session.Connect();
            CafeHost host = CafeHost.Create(session);
            host.InitializeModule(new PELMEDEX.ProcessAutomation.Workspace.Module());
            host.Run();
        }
    }
}
