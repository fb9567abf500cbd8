// Stand-in for PELMEDEX.WeakEvents: event managers that hold their listeners (and the sources) only
// weakly, so a subscription keeps neither alive. A manager subscribes once to each source that has
// listeners and hands every event to the listeners still alive through ReceiveWeakEvent.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PELMEDEX.WeakEvents
{
    /// <summary>
    /// Receives the events of the sources it listens to through a weak event manager.
    /// </summary>
    public interface IWeakEventListener
    {
        /// <summary>
        /// Handles an event delivered by the manager of the given type.
        /// </summary>
        /// <returns>true if the listener handled the event.</returns>
        bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e);
    }

    /// <summary>
    /// Base of the weak event managers: per source, the list of weakly held listeners.
    /// </summary>
    public abstract class WeakEventManager
    {
        private static readonly object SyncRoot = new object();
        private static readonly List<WeakEventManager> Managers = new List<WeakEventManager>();
        private readonly Dictionary<SourceKey, List<WeakReference>> _sources = new Dictionary<SourceKey, List<WeakReference>>();

        protected WeakEventManager()
        {
            lock (SyncRoot)
            {
                Managers.Add(this);
            }
        }

        /// <summary>
        /// Subscribes the manager to the source's event.
        /// </summary>
        protected abstract void StartListening(object source);

        /// <summary>
        /// Unsubscribes the manager from the source's event.
        /// </summary>
        protected abstract void StopListening(object source);

        /// <summary>
        /// Drops the listeners that were collected, and stops listening to sources that were
        /// collected or have no listener left, in every manager.
        /// </summary>
        public static void Purge()
        {
            lock (SyncRoot)
            {
                foreach (WeakEventManager manager in Managers)
                {
                    foreach (KeyValuePair<SourceKey, List<WeakReference>> entry in manager._sources.ToList())
                    {
                        entry.Value.RemoveAll(reference => !reference.IsAlive);
                        object source = entry.Key.Target;
                        if (source == null || entry.Value.Count == 0)
                        {
                            manager._sources.Remove(entry.Key);
                            if (source != null)
                            {
                                manager.StopListening(source);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the listener to the source; a listener added twice gets each event twice.
        /// </summary>
        protected void ProtectedAddListener(object source, IWeakEventListener listener)
        {
            CheckArguments(source, listener);
            lock (SyncRoot)
            {
                SourceKey key = new SourceKey(source);
                List<WeakReference> listeners;
                if (!_sources.TryGetValue(key, out listeners))
                {
                    StartListening(source);
                    listeners = new List<WeakReference>();
                    _sources.Add(key, listeners);
                }
                listeners.Add(new WeakReference(listener));
            }
        }

        /// <summary>
        /// Removes one addition of the listener to the source; the last removal unsubscribes.
        /// </summary>
        protected void ProtectedRemoveListener(object source, IWeakEventListener listener)
        {
            CheckArguments(source, listener);
            lock (SyncRoot)
            {
                SourceKey key = new SourceKey(source);
                List<WeakReference> listeners;
                if (_sources.TryGetValue(key, out listeners))
                {
                    int index = listeners.FindIndex(reference => ReferenceEquals(reference.Target, listener));
                    if (index >= 0)
                    {
                        listeners.RemoveAt(index);
                    }
                    listeners.RemoveAll(reference => !reference.IsAlive);
                    if (listeners.Count == 0)
                    {
                        _sources.Remove(key);
                        StopListening(source);
                    }
                }
            }
        }

        protected bool ProtectedIsListening(object source, IWeakEventListener listener)
        {
            CheckArguments(source, listener);
            lock (SyncRoot)
            {
                List<WeakReference> listeners;
                return _sources.TryGetValue(new SourceKey(source), out listeners)
                    && listeners.Any(reference => ReferenceEquals(reference.Target, listener));
            }
        }

        /// <summary>
        /// Hands an event of the sender to each of its listeners that is still alive.
        /// </summary>
        protected void DeliverEvent(object sender, EventArgs e)
        {
            List<IWeakEventListener> targets = new List<IWeakEventListener>();
            lock (SyncRoot)
            {
                List<WeakReference> listeners;
                if (sender == null || !_sources.TryGetValue(new SourceKey(sender), out listeners))
                {
                    return;
                }
                foreach (WeakReference reference in listeners)
                {
                    IWeakEventListener listener = reference.Target as IWeakEventListener;
                    if (listener != null)
                    {
                        targets.Add(listener);
                    }
                }
            }

            Type managerType = GetType();
            foreach (IWeakEventListener listener in targets)
            {
                listener.ReceiveWeakEvent(managerType, sender, e);
            }
        }

        private static void CheckArguments(object source, IWeakEventListener listener)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
        }

        /// <summary>
        /// A source held weakly, compared by identity.
        /// </summary>
        private sealed class SourceKey
        {
            private readonly WeakReference _source;
            private readonly int _hashCode;

            public SourceKey(object source)
            {
                _source = new WeakReference(source);
                _hashCode = RuntimeHelpers.GetHashCode(source);
            }

            public object Target
            {
                get { return _source.Target; }
            }

            public override int GetHashCode()
            {
                return _hashCode;
            }

            public override bool Equals(object obj)
            {
                SourceKey other = obj as SourceKey;
                if (other == null)
                {
                    return false;
                }
                object target = Target;
                return ReferenceEquals(this, other) || (target != null && ReferenceEquals(target, other.Target));
            }
        }
    }

    /// <summary>
    /// Weak listening to INotifyPropertyChanged.PropertyChanged.
    /// </summary>
    public sealed class PropertyChangedWeakEventManager : WeakEventManager
    {
        private static readonly PropertyChangedWeakEventManager Instance = new PropertyChangedWeakEventManager();

        private PropertyChangedWeakEventManager()
        {
        }

        public static void AddListener(INotifyPropertyChanged source, IWeakEventListener listener)
        {
            Instance.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(INotifyPropertyChanged source, IWeakEventListener listener)
        {
            Instance.ProtectedRemoveListener(source, listener);
        }

        public static bool IsListening(INotifyPropertyChanged source, IWeakEventListener listener)
        {
            return Instance.ProtectedIsListening(source, listener);
        }

        protected override void StartListening(object source)
        {
            ((INotifyPropertyChanged)source).PropertyChanged += OnPropertyChanged;
        }

        protected override void StopListening(object source)
        {
            ((INotifyPropertyChanged)source).PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DeliverEvent(sender, e);
        }
    }

    /// <summary>
    /// Weak listening to the ListChanged event of a list: an event of that name on the list's class or
    /// one of its interfaces (e.g. IBindingList), whose handler takes a sender and event arguments.
    /// </summary>
    public sealed class ListChangedWeakEventManager : WeakEventManager
    {
        private static readonly ListChangedWeakEventManager Instance = new ListChangedWeakEventManager();
        private static readonly MethodInfo HandlerMethod = typeof(ListChangedWeakEventManager).GetMethod("OnListChanged", BindingFlags.Instance | BindingFlags.NonPublic);

        private ListChangedWeakEventManager()
        {
        }

        public static void AddListener(object source, IWeakEventListener listener)
        {
            Instance.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(object source, IWeakEventListener listener)
        {
            Instance.ProtectedRemoveListener(source, listener);
        }

        public static bool IsListening(object source, IWeakEventListener listener)
        {
            return Instance.ProtectedIsListening(source, listener);
        }

        protected override void StartListening(object source)
        {
            EventInfo listChanged = GetListChangedEvent(source);
            listChanged.AddEventHandler(source, Delegate.CreateDelegate(listChanged.EventHandlerType, this, HandlerMethod));
        }

        protected override void StopListening(object source)
        {
            EventInfo listChanged = GetListChangedEvent(source);
            listChanged.RemoveEventHandler(source, Delegate.CreateDelegate(listChanged.EventHandlerType, this, HandlerMethod));
        }

        private static EventInfo GetListChangedEvent(object source)
        {
            Type type = source.GetType();
            EventInfo listChanged = type.GetEvent("ListChanged")
                ?? type.GetInterfaces().Select(contract => contract.GetEvent("ListChanged")).FirstOrDefault(found => found != null);
            if (listChanged == null)
            {
                throw new ArgumentException("The source has no ListChanged event.", "source");
            }
            return listChanged;
        }

        private void OnListChanged(object sender, EventArgs e)
        {
            DeliverEvent(sender, e);
        }
    }
}
