// Stand-in for IceLib's process automation classes: launching a flow on the stand-in server and asking
// whether instances of a flow are running. The server finds the flow in its catalogue (flowcatalog.xml)
// and records each instance it starts in processes.xml of its data folder; a launched debug instance
// keeps running, since the stand-in server executes no flow steps.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Xml;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.StandIn;

namespace PELMEDEX.IceLib
{
    public class AsyncCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        private readonly T _result;

        public AsyncCompletedEventArgs(T result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            _result = result;
        }

        public T Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return _result;
            }
        }
    }
}

namespace PELMEDEX.IceLib.ProcessAutomation
{
    public enum ProcessLaunchMode
    {
        Normal,
        Debug
    }

    public enum PasOverloadedAtLaunchOption
    {
        None,
        ChangeDeviceOnly
    }

    public class ProcessLaunchParameters
    {
        public ProcessLaunchMode ProcessLaunchMode { get; set; }
        public PasOverloadedAtLaunchOption PasOverloadedAtlaunchOption { get; set; }
        public Version Version { get; set; }
    }

    public class ProcessInstance
    {
        internal ProcessInstance(long numericId)
        {
            NumericId = numericId;
        }

        public long NumericId { get; private set; }
    }

    public class ProcessManager
    {
        private readonly Session _session;

        private ProcessManager(Session session)
        {
            _session = session;
        }

        public static ProcessManager GetInstance(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            return new ProcessManager(session);
        }

        /// <summary>Starts an instance of the flow's version (a stored version of the catalogue); the
        /// callback gets the instance, or the error when the server has no such flow or version.</summary>
        public void LaunchProcessAsync(string flowId, ProcessLaunchParameters parameters, EventHandler<AsyncCompletedEventArgs<ProcessInstance>> completedCallback, object userState)
        {
            _session.EnsureConnected();
            ThreadPool.QueueUserWorkItem(state =>
            {
                ProcessInstance instance = null;
                Exception error = null;
                try
                {
                    instance = Launch(flowId, parameters);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                completedCallback(this, new AsyncCompletedEventArgs<ProcessInstance>(instance, error, false, userState));
            });
        }

        public bool CheckForRunningProcess(string flowId)
        {
            _session.EnsureConnected();
            lock (Server.SyncRoot)
            {
                XmlDocument processes = Server.LoadXml("processes.xml");
                return processes != null && processes.DocumentElement.SelectSingleNode("instance[@flow=" + Literal(flowId) + "]") != null;
            }
        }

        private ProcessInstance Launch(string flowId, ProcessLaunchParameters parameters)
        {
            lock (Server.SyncRoot)
            {
                XmlDocument catalog = Server.LoadXml("flowcatalog.xml");
                XmlElement item = catalog == null ? null : (XmlElement)catalog.DocumentElement.SelectSingleNode("item[@id=" + Literal(flowId) + "]");
                if (item == null || item.GetAttribute("deleted") == "true")
                {
                    throw new InvalidOperationException("The flow does not exist on the server.");
                }
                string version = parameters.Version == null ? item.GetAttribute("published") : parameters.Version.ToString();
                if (String.IsNullOrEmpty(version) || item.SelectSingleNode("version[@number=" + Literal(version) + "]") == null)
                {
                    throw new InvalidOperationException("The flow has no version " + version + " on the server.");
                }
                XmlDocument processes = Server.LoadXml("processes.xml");
                if (processes == null)
                {
                    processes = new XmlDocument();
                    processes.AppendChild(processes.CreateElement("processes"));
                }
                long id = processes.DocumentElement.ChildNodes.Count + 1;
                XmlElement instance = processes.CreateElement("instance");
                instance.SetAttribute("id", id.ToString(CultureInfo.InvariantCulture));
                instance.SetAttribute("flow", flowId);
                instance.SetAttribute("version", version);
                instance.SetAttribute("mode", parameters.ProcessLaunchMode.ToString());
                instance.SetAttribute("user", _session.UserId);
                processes.DocumentElement.AppendChild(instance);
                processes.Save(Server.PathOf("processes.xml"));
                return new ProcessInstance(id);
            }
        }

        private static string Literal(string text)
        {
            return text.Contains("'") ? "\"" + text + "\"" : "'" + text + "'";
        }
    }
}

namespace PELMEDEX.IceLib.Security { internal static class NamespaceMarker { } }
namespace PELMEDEX.IceLib.ConfigurationService { internal static class NamespaceMarker { } }
namespace PELMEDEX.IceLib.ProcessAutomation.DataTypes { internal static class NamespaceMarker { } }
