using System;
using System.Diagnostics;
using System.Threading;
using PELMEDEX.ProcessAutomation.Core;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    ///<summary>
    /// Implements the <see cref="IDisposable"/> interface so classes can end a lock scope with a using 
    /// statement and enter/exit messages are written to the trace. Use the 
    /// <see cref="TraceLock(Object,String)"/> constructor to enter a lock scope.
    /// </summary>
    internal class TraceLock : IDisposable
    {
        private object _lockObj;
        private string _objName;

        /// <param name="lockObj">The object to lock.</param>
        /// <param name="objName">A description of the lock object.</param>
        internal TraceLock(object lockObj, string objName)
        {
            GuardTrace.ArgumentNotNull(lockObj, "lockObj", TraceTopics.Workspace);
            _lockObj = lockObj;
            _objName = objName;

            // Tracing on both sides of Monitor.Enter brackets the wait. An "Aquiring" message with
            // no matching "Lock aquired" shows a thread blocked on this object. The instance is
            // returned already owning the lock.
            TraceTopics.Workspace.status("Aquiring lock for {}", _objName);
            Monitor.Enter(_lockObj);
            TraceTopics.Workspace.status("Lock aquired for {}", _objName);
        }

        /// <summary>
        /// Releases the lock and writes a trace message.
        /// </summary>
        public void Dispose()
        {
            // The flag makes a second Dispose do nothing, so Monitor.Exit runs at most once per
            // instance. Dispose must run on the thread that entered, because Monitor.Exit throws
            // SynchronizationLockException for a thread that does not own the lock.
            if (!disposed)
            {
                Monitor.Exit(_lockObj);
                TraceTopics.Workspace.status("Released lock for {}", _objName);
                disposed = true;
                GC.SuppressFinalize(this);
            }

        }

        private bool disposed = false;

        /// <summary>
        /// Reached only when Dispose was never called, since Dispose suppresses finalization. The
        /// finalizer thread does not own the lock, so it cannot release it.
        /// </summary>
        ~TraceLock()
        {
            TraceTopics.Workspace.warning("The lock scope for {} was never disposed", _objName);
        }
    }

    /// <summary>
    /// Static wrappers that write trace messages around ReaderWriterLock calls. objName must be
    /// non-empty and is checked before the lock is touched.
    /// </summary>
    public static class TraceReaderWriterLock
    {

        public static void TraceAcquireReaderLock(ReaderWriterLock rwl, Int32 millisecondsTimeout, String objName)
        {
            GuardTrace.ArgumentNotNullOrEmptyString(objName, "objName", TraceTopics.Workspace);
            TraceTopics.Workspace.status("Aquiring reader lock for {}", objName);
            // AcquireReaderLock throws ApplicationException when the timeout elapses, so the
            // "Aquired" message appears only on success.
            rwl.AcquireReaderLock(millisecondsTimeout);
            TraceTopics.Workspace.status("Aquired reader lock for {}", objName);
        }

        public static void TraceReleaseReaderLock(ReaderWriterLock rwl, String objName)
        {
            GuardTrace.ArgumentNotNullOrEmptyString(objName, "objName", TraceTopics.Workspace);
            // The release comes first and the trace after it. Releasing a lock this thread does
            // not hold throws before any message is written.
            rwl.ReleaseReaderLock();
            TraceTopics.Workspace.status("Released reader lock for {}", objName);
        }

        public static void TraceAcquireWriterLock(ReaderWriterLock rwl, Int32 millisecondsTimeout, String objName)
        {
            GuardTrace.ArgumentNotNullOrEmptyString(objName, "objName", TraceTopics.Workspace);
            TraceTopics.Workspace.status("Aquiring writer lock for {}", objName);
            rwl.AcquireWriterLock(millisecondsTimeout);
            TraceTopics.Workspace.status("Aquired writer lock for {}", objName);
        }

        public static void TraceReleaseWriterLock(ReaderWriterLock rwl, String objName)
        {
            GuardTrace.ArgumentNotNullOrEmptyString(objName, "objName", TraceTopics.Workspace);
            rwl.ReleaseWriterLock();
            TraceTopics.Workspace.status("Released writer lock for {}", objName);
        }
    }

    /// <summary>
    /// Trace class for Workspace module.
    /// </summary>
    internal class TraceWorkspace : TopicTracer
    {
        /// <summary>
        /// The topic is registered once, when the type is first initialized, and every instance
        /// returns the same handle.
        /// </summary>
        public static int hdl = I3Trace.initialize_topic("IPA_Workspace");

        /// <summary>
        /// return topic trace handle.
        /// </summary>
        public override int get_handle()
        {
            return hdl;
        }
    }

    internal static class TraceTopics
    {
        private static TraceWorkspace _Workspace;

        /// <summary>
        /// Runs once, before the first use of TraceTopics, so CafeTracing.Init has been called
        /// before any Workspace message goes through this class.
        /// </summary>
        static TraceTopics()
        {
            _Workspace = new TraceWorkspace();
            PELMEDEX.Cafe.Interface.CafeTracing.Init();
        }

        public static TraceWorkspace Workspace
        {
            get
            {
                return _Workspace;
            }
        }
    }
}
