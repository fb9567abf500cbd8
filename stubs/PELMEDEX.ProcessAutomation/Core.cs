// Stand-in for the process designer framework's core services (PELMEDEX.ProcessAutomation.Core): the
// environment, the UI synchronisation context, the background task queue, message boxes, the status bar
// and the small helpers the workspace module calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.ProcessAutomation.Base.Services;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Core
{
    /// <summary>Raises IdleAsync once the application has seen no input for IdleTime, and Activity on input.</summary>
    public class ApplicationIdle : IMessageFilter
    {
        private readonly System.Threading.Timer _timer;
        private readonly object _lock = new object();
        private TimeSpan _idleTime = TimeSpan.FromMinutes(10);
        private bool _idle;
        private bool _stopped;

        public ApplicationIdle()
        {
            _timer = new System.Threading.Timer(OnTimer);
            Application.AddMessageFilter(this);
            Restart();
        }

        public event EventHandler IdleAsync;
        public event EventHandler Activity;

        public TimeSpan IdleTime
        {
            get { return _idleTime; }
            set
            {
                _idleTime = value;
                Restart();
            }
        }

        /// <summary>Counts as user input: the idle time starts again.</summary>
        public void NotifyActivity()
        {
            bool wasIdle;
            lock (_lock)
            {
                wasIdle = _idle;
                _idle = false;
            }
            Restart();
            EventHandler handler = Activity;
            if (handler != null && wasIdle)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            Application.RemoveMessageFilter(this);
        }

        private void Restart()
        {
            lock (_lock)
            {
                if (!_stopped)
                {
                    _timer.Change(_idleTime, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private void OnTimer(object state)
        {
            lock (_lock)
            {
                if (_stopped || _idle)
                {
                    return;
                }
                _idle = true;
            }
            EventHandler handler = IdleAsync;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            const int WM_KEYDOWN = 0x0100, WM_MOUSEMOVE = 0x0200, WM_LBUTTONDOWN = 0x0201, WM_RBUTTONDOWN = 0x0204;
            if (m.Msg == WM_KEYDOWN || m.Msg == WM_MOUSEMOVE || m.Msg == WM_LBUTTONDOWN || m.Msg == WM_RBUTTONDOWN)
            {
                NotifyActivity();
            }
            return false;
        }
    }

    /// <summary>Shows the wait cursor until disposed.</summary>
    public class ApplicationWaitCursor : IDisposable
    {
        private readonly Cursor _previous;

        public ApplicationWaitCursor()
        {
            _previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = _previous;
        }
    }

    public static class AsyncTaskHelper
    {
        public static void StartTask(Action backgroundWork)
        {
            StartTask(backgroundWork, null);
        }

        /// <summary>Runs the work on a pool thread, then the completion on the UI thread.</summary>
        public static void StartTask(Action backgroundWork, Action completedOnUiThread)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            ThreadPool.QueueUserWorkItem(state =>
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                try
                {
                    backgroundWork();
                }
                catch (Exception ex)
                {
                    TraceTopics.Core.exception(ex);
                }
                if (completedOnUiThread != null)
                {
                    UISyncContextResolver.Post(param => completedOnUiThread(), null);
                }
            });
        }

        public static void SetThreadUiCulture(Thread thread)
        {
            thread.CurrentUICulture = UISyncContextResolver.UiCulture;
        }
    }

    /// <summary>A tool strip of push buttons.</summary>
    public class ButtonToolStrip : ToolStrip
    {
    }

    public static class ErrorProviderExtensions
    {
        public static void SetCommonErrorIcon(this ErrorProvider errorProvider)
        {
            errorProvider.Icon = SystemIcons.Error;
        }
    }

    public static class Guard
    {
        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }

    /// <summary>Argument guards that trace before they throw.</summary>
    public static class GuardTrace
    {
        public static void ArgumentNotNull(object argument, string argumentName, TopicTracer tracer)
        {
            if (argument == null)
            {
                tracer.error("Argument {} is null", argumentName);
                throw new ArgumentNullException(argumentName);
            }
        }

        public static void ArgumentNotNullOrEmptyString(string argument, string argumentName, TopicTracer tracer)
        {
            ArgumentNotNull(argument, argumentName, tracer);
            if (argument.Length == 0)
            {
                tracer.error("Argument {} is empty", argumentName);
                throw new ArgumentException("The string is empty.", argumentName);
            }
        }
    }

    /// <summary>The Interaction Center requirements of a flow: the licence it needs.</summary>
    [DoXmlName("ICRequirements")]
    [DoXmlAttribute("RequiredLicense", "requiredLicense")]
    public class ICRequirements : IICRequirements
    {
        public ICRequirements(object owner)
        {
        }

        public string RequiredLicense { get; set; }

        /// <summary>Sets the licence without checking it.</summary>
        public string RequiredLicenseNoValidation
        {
            get { return RequiredLicense; }
            set { RequiredLicense = value; }
        }

        public void Dispose()
        {
        }
    }

    public class LicenseUnavailableException : Exception
    {
        public LicenseUnavailableException(string license)
            : base("The license " + license + " is not available.")
        {
            License = license;
        }

        public string License { get; private set; }
    }

    public static class MemoryHelper
    {
        public static void Cleanup(bool waitForFinalizers)
        {
            GC.Collect();
            if (waitForFinalizers)
            {
                GC.WaitForPendingFinalizers();
            }
        }
    }

    /// <summary>Message boxes shown on the UI thread; answers come back to the caller.</summary>
    public static class MessageBoxHelper
    {
        /// <summary>A test or a host may answer the boxes instead of showing them.</summary>
        public static Func<string, MessageBoxButtons, MessageBoxIcon, DialogResult> Answer { get; set; }

        public static DialogResult SafeShowErrorMessageBox(string message, IWin32Window owner)
        {
            return SafeShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Error, owner);
        }

        public static DialogResult SafeShowErrorMessageBox(string message, System.Windows.Window owner)
        {
            return SafeShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Error, null);
        }

        public static DialogResult SafeShowInfoMessageBox(string message, IWin32Window owner)
        {
            return SafeShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Information, owner);
        }

        public static DialogResult SafeShowWarningMessageBox(string message, IWin32Window owner)
        {
            return SafeShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Warning, owner);
        }

        public static DialogResult SafeShowQuestionMessageBox(string message, IWin32Window owner)
        {
            return SafeShowMessageBox(message, MessageBoxButtons.YesNo, MessageBoxIcon.Question, owner);
        }

        public static DialogResult SafeShowQuestionMessageBox(string message, System.Windows.Window owner)
        {
            return SafeShowMessageBox(message, MessageBoxButtons.YesNo, MessageBoxIcon.Question, null);
        }

        public static DialogResult SafeShowMessageBox(string message, MessageBoxButtons buttons, MessageBoxIcon icon, IWin32Window owner)
        {
            TraceTopics.Core.note("Message box ({}): {}", icon, message);
            Func<string, MessageBoxButtons, MessageBoxIcon, DialogResult> answer = Answer;
            if (answer != null)
            {
                return answer(message, buttons, icon);
            }
            DialogResult result = DialogResult.None;
            UISyncContextResolver.Send(state => result = MessageBox.Show(owner, message, Application.ProductName, buttons, icon), null);
            return result;
        }
    }

    /// <summary>The process designer's environment: the session, the services and the server's scheme.</summary>
    public sealed class ProcessAutomationEnvironment : IProcessAutomationEnvironment
    {
        private static readonly ProcessAutomationEnvironment _instance = new ProcessAutomationEnvironment();
        private Session _session;

        private ProcessAutomationEnvironment()
        {
        }

        public static IProcessAutomationEnvironment GetInstance()
        {
            return _instance;
        }

        /// <summary>The owner window of dialogs: the host's main form.</summary>
        public static IWin32Window NativeParentWindow
        {
            get
            {
                return Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            }
        }

        public Session Session
        {
            get { return _session; }
            set { _session = value; }
        }

        public IDesignableObjectService DesignableObjectService
        {
            get
            {
                return ServicesManager.Get<IDesignableObjectService>(false);
            }
        }

        /// <summary>The server uses the newer version scheme: the setting pasv2="true" on the root of the
        /// stand-in server's flowcatalog.xml.</summary>
        public bool IsPASv2
        {
            get
            {
                System.Xml.XmlDocument catalog = PELMEDEX.IceLib.StandIn.Server.LoadXml("flowcatalog.xml");
                return catalog != null && catalog.DocumentElement.GetAttribute("pasv2") == "true";
            }
        }

        /// <summary>Readies the environment; the session may still be unset.</summary>
        public void Initialize()
        {
            IsInitialized = true;
        }

        public bool IsInitialized { get; private set; }

        public bool TryGetSession(out Session session)
        {
            session = _session;
            return session != null;
        }

        public bool TryGetProcessAutomationService(out IProcessAutomationService service)
        {
            service = ServicesManager.Get<IProcessAutomationService>(false);
            return service != null;
        }
    }

    /// <summary>Files of the session user on the server.</summary>
    public class RemoteFileHelper
    {
        private readonly Session _session;

        public RemoteFileHelper(Session session)
        {
            _session = session;
        }
    }

    /// <summary>Status bar messages through the host's status reporting service.</summary>
    public static class StatusMessageHelper
    {
        public static void ShowSimpleMessage(string message)
        {
            ShowSimpleMessage(message, null, null);
        }

        public static void ShowSimpleMessage(string message, Image image)
        {
            ShowSimpleMessage(message, image, null);
        }

        public static void ShowSimpleMessage(string message, Image image, string toolTip)
        {
            TraceTopics.Core.status("{}", message);
            IStatusReportingService service = ServicesManager.Get<IStatusReportingService>(false);
            if (service != null)
            {
                service.StatusText = message;
            }
        }

        public static void ShowSimpleProgess(string correlationId, string message, int value, int maximum)
        {
            IStatusReportingService service = ServicesManager.Get<IStatusReportingService>(false);
            if (service != null)
            {
                service.StatusText = String.Format(CultureInfo.CurrentCulture, "{0} ({1}/{2})", message, value, maximum);
            }
        }

        public static void StopSimpleProgress(string correlationId)
        {
            IStatusReportingService service = ServicesManager.Get<IStatusReportingService>(false);
            if (service != null)
            {
                service.StatusText = String.Empty;
            }
        }
    }

    /// <summary>A named piece of work for the TaskScheduler.</summary>
    public class Task
    {
        public Task(string name, Action<object> work, bool runOnUiThread)
        {
            Name = name;
            Work = work;
            RunOnUiThread = runOnUiThread;
        }

        public string Name { get; private set; }
        internal Action<object> Work { get; private set; }
        internal bool RunOnUiThread { get; private set; }
    }

    /// <summary>One background queue: scheduled tasks run one after the other, in order.</summary>
    public static class TaskScheduler
    {
        private static readonly Queue<Task> _queue = new Queue<Task>();
        private static Thread _thread;

        public static bool IsStarted
        {
            get { lock (_queue) { return _thread != null; } }
        }

        public static void Start()
        {
            lock (_queue)
            {
                if (_thread != null)
                {
                    return;
                }
                _thread = new Thread(Run) { IsBackground = true, Name = "TaskScheduler" };
                _thread.Start(_thread);
            }
        }

        public static void Stop()
        {
            lock (_queue)
            {
                _thread = null;
                Monitor.PulseAll(_queue);
            }
        }

        public static void Schedule(Task task)
        {
            lock (_queue)
            {
                _queue.Enqueue(task);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>Waits until every task scheduled so far has run.</summary>
        public static void WaitForIdle()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Schedule(new Task("WaitForIdle", state => done.Set(), false));
            done.WaitOne();
        }

        private static void Run(object self)
        {
            while (true)
            {
                Task task;
                lock (_queue)
                {
                    while (_queue.Count == 0 && _thread == self)
                    {
                        Monitor.Wait(_queue);
                    }
                    if (_thread != self)
                    {
                        return;
                    }
                    task = _queue.Dequeue();
                }
                try
                {
                    if (task.RunOnUiThread)
                    {
                        UISyncContextResolver.Send(new SendOrPostCallback(task.Work), null);
                    }
                    else
                    {
                        task.Work(null);
                    }
                }
                catch (Exception ex)
                {
                    TraceTopics.Core.exception(ex, "Task {} failed", task.Name);
                }
            }
        }
    }

    public enum TreeViewStyle
    {
        DisplayFieldsAndProperties
    }

    /// <summary>The UI thread: callbacks run there through a control created on it (Windows Forms).</summary>
    public static class UISyncContextResolver
    {
        private static Control _control;

        internal static CultureInfo UiCulture { get; private set; }

        public static bool IsInitialized
        {
            get { return _control != null; }
        }

        /// <summary>Takes the calling thread as the UI thread.</summary>
        public static void Initialize()
        {
            Control control = new Control();
            control.CreateControl();
            UiCulture = Thread.CurrentThread.CurrentUICulture;
            _control = control;
        }

        public static void Post(SendOrPostCallback callback, object state)
        {
            if (_control == null)
            {
                callback(state);
                return;
            }
            _control.BeginInvoke(callback, state);
        }

        public static void Send(SendOrPostCallback callback, object state)
        {
            Send(callback, state, false);
        }

        /// <summary>Runs the callback on the UI thread and waits for it; directly when already there.</summary>
        public static void Send(SendOrPostCallback callback, object state, bool rethrow)
        {
            if (_control == null || !_control.InvokeRequired)
            {
                callback(state);
                return;
            }
            Exception error = null;
            _control.Invoke(new SendOrPostCallback(param =>
            {
                try
                {
                    callback(param);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }), state);
            if (error != null)
            {
                TraceTopics.Core.exception(error);
                if (rethrow)
                {
                    throw error;
                }
            }
        }
    }

    public class UnsupportedProcessXmlFormatException : Exception
    {
        public UnsupportedProcessXmlFormatException(Version version, IICRequirements requirements)
            : base("The process XML format " + version + " is not supported.")
        {
            Version = version;
            Requirements = requirements;
        }

        public Version Version { get; private set; }
        public IICRequirements Requirements { get; private set; }
    }

    public static class VersionHelper
    {
        /// <summary>Parses "1", "1.2", "1.2.3" or "1.2.3.4"; missing parts are 0.</summary>
        public static Version ParseRelaxed(string s)
        {
            string[] parts = (s ?? String.Empty).Trim().Split('.');
            int[] numbers = new int[4];
            for (int i = 0; i < parts.Length && i < 4; i++)
            {
                Int32.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i]);
            }
            return new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
        }
    }

    internal static class TraceTopics
    {
        public static readonly CoreTopic Core = new CoreTopic();

        internal sealed class CoreTopic : TopicTracer
        {
            private static readonly int _handle = I3Trace.initialize_topic("IPA_Core");

            public override int get_handle()
            {
                return _handle;
            }
        }
    }
}

namespace PELMEDEX.ProcessAutomation.Core.Search { internal static class NamespaceMarker { } }
