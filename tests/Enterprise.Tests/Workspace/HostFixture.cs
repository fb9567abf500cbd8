// Starts the workspace module once for the Workspace test collection, as its host does: the host stand-in's
// services for a session of jdoe on machine M1, Module.Initialize and ApplicationStarted, all on a UI thread
// of their own that runs a message loop. Tests run their steps on that thread (OnUi) and wait for the
// module's background work (WaitFor); a modal dialog is answered from the test thread (Answer).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELMEDEX.Cafe.Host;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;

namespace Enterprise.Tests.Workspace
{
    public sealed class HostFixture : IDisposable
    {
        private readonly Thread _thread;
        private Form _loop;

        public HostFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "pelmedex-workspace-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("PELMEDEX_SERVER_DATA", DataFolder);
            Environment.SetEnvironmentVariable("PELMEDEX_CAFE_PROFILE", Path.Combine(DataFolder, "profile.xml"));
            Environment.SetEnvironmentVariable("PELMEDEX_TRACE_FILE", Path.Combine(DataFolder, "trace.log"));

            ManualResetEvent ready = new ManualResetEvent(false);
            _thread = new Thread(() =>
            {
                _loop = new Form();
                IntPtr handle = _loop.Handle;
                ready.Set();
                Application.Run();
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            ready.WaitOne();

            OnUi(() =>
            {
                Session = new Session("jdoe", "M1");
                Session.Connect();
                Host = CafeHost.Create(Session);
                Host.InitializeModule(new Module());
                Host.Start();
            });
            WaitFor(() => Service.InternalWorkspace != null && Service.InternalWorkspace.IsLoaded);
        }

        public string DataFolder { get; private set; }
        public Session Session { get; private set; }
        public CafeHost Host { get; private set; }

        internal ProcessAutomationService Service
        {
            get { return ServicesManager.Get<ProcessAutomationService>(false); }
        }

        internal PELMEDEX.ProcessAutomation.Workspace.Workspace Workspace
        {
            get { return Service.InternalWorkspace; }
        }

        /// <summary>Runs the step on the UI thread and waits for it; its exception comes back here.</summary>
        public void OnUi(Action step)
        {
            Exception error = null;
            _loop.Invoke(new MethodInvoker(() =>
            {
                try
                {
                    step();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }));
            if (error != null)
            {
                throw new InvalidOperationException("The step failed on the UI thread.", error);
            }
        }

        public T OnUi<T>(Func<T> step)
        {
            T result = default(T);
            OnUi(() => { result = step(); });
            return result;
        }

        /// <summary>Waits, with the UI thread running, until the condition holds there.</summary>
        public void WaitFor(Func<bool> condition, int timeoutMilliseconds = 15000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!OnUi(condition))
            {
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for the module.");
                Thread.Sleep(20);
            }
        }

        /// <summary>Starts the step on the UI thread without waiting (it may show a modal dialog).</summary>
        public IAsyncResult Begin(Action step)
        {
            return _loop.BeginInvoke(new MethodInvoker(step));
        }

        /// <summary>Waits for an open form of type T, then runs the answer on the UI thread.</summary>
        public void Answer<T>(Action<T> answer) where T : Form
        {
            T form = null;
            WaitFor(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null);
            OnUi(() => answer(form));
        }

        public void Dispose()
        {
            try
            {
                OnUi(() => Application.ExitThread());
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    [CollectionDefinition("Workspace")]
    public sealed class WorkspaceCollection : ICollectionFixture<HostFixture>
    {
    }
}
