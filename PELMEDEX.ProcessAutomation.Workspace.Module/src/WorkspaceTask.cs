using System;
using System.Threading;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Marks the workspace busy while a named piece of work runs: the task holds the busy lock and is
    /// counted from its creation until it is disposed, on the thread that created it.
    /// </summary>
    internal sealed class WorkspaceTask : IDisposable
    {
        private static readonly object _busyLockObject = new object();
        private static int _taskCount;
        private readonly string _name;
        private bool _disposed;

        public WorkspaceTask(string name)
        {
            _name = name;
            Monitor.Enter(_busyLockObject);
            Interlocked.Increment(ref _taskCount);
            TraceTopics.Workspace.verbose("Workspace task started: {}", _name);
        }

        /// <summary>
        /// Held by every running task; free when the workspace is not busy.
        /// </summary>
        public static object BusyLockObject
        {
            get { return _busyLockObject; }
        }

        /// <summary>
        /// The number of tasks not yet disposed.
        /// </summary>
        public static int TaskCount
        {
            get { return Thread.VolatileRead(ref _taskCount); }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Interlocked.Decrement(ref _taskCount);
                Monitor.Exit(_busyLockObject);
                TraceTopics.Workspace.verbose("Workspace task ended: {}", _name);
            }
        }
    }
}
