// Stand-in for the host framework's general interfaces: services registry, modules, application,
// session, access, persistence, tracing, help and path helpers. The implementations are in Host/.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Modules;
using PELMEDEX.IceLib.Connection;

namespace PELMEDEX.Cafe.Interface
{
    public static class BrandedProducts
    {
        public static string InteractionProcessAutomation
        {
            get { return "Process Automation"; }
        }
    }

    public class CafeEventArgs<T> : EventArgs
    {
        public CafeEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }

    /// <summary>The host's tracing: the default sinks and the host's own topic.</summary>
    public static class CafeTracing
    {
        private static readonly CafeTopic _topic = new CafeTopic();

        internal static TopicTracer Topic
        {
            get { return _topic; }
        }

        public static void Init()
        {
            i3trace_net.I3Trace.initialize_default_sinks();
        }

        private sealed class CafeTopic : TopicTracer
        {
            private readonly int _handle = i3trace_net.I3Trace.initialize_topic("Cafe");

            public override int get_handle()
            {
                return _handle;
            }
        }
    }
}

namespace PELMEDEX.Cafe.Interface.Services
{
    /// <summary>The host's service container: one service object per service type.</summary>
    public static class ServicesManager
    {
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static T Get<T>()
        {
            return Get<T>(false);
        }

        public static T Get<T>(bool required)
        {
            return (T)Get(typeof(T), required);
        }

        public static object Get(Type serviceType)
        {
            return Get(serviceType, false);
        }

        /// <summary>The service registered for the type; null, or an exception when required, if none is.</summary>
        public static object Get(Type serviceType, bool required)
        {
            object service;
            lock (_services)
            {
                _services.TryGetValue(serviceType, out service);
            }
            if (service == null && required)
            {
                throw new InvalidOperationException("No service is registered for " + serviceType.FullName + ".");
            }
            return service;
        }

        public static void Add<T>(T service)
        {
            Add(typeof(T), service);
        }

        public static void Add(Type serviceType, object service)
        {
            if (service != null && !serviceType.IsInstanceOfType(service))
            {
                throw new ArgumentException("The service is not a " + serviceType.FullName + ".", "service");
            }
            lock (_services)
            {
                _services[serviceType] = service;
            }
        }
    }
}

namespace PELMEDEX.Cafe.Interface.Modules
{
    public interface ICafeModule
    {
        string Title { get; }
        string Description { get; }
        Icon Icon { get; }
    }

    /// <summary>Implemented by a module's entry class; the host calls Initialize once when it loads the module.</summary>
    public interface ICafeModuleInitializer
    {
        void Initialize();
    }

    public interface IRegisteredModuleCollection
    {
        ICafeModule this[string id] { get; }
        ICafeModule Register(string id, string title, string description, Icon icon);
    }
}

namespace PELMEDEX.Cafe.Interface.Application
{
    public interface IApplicationService
    {
        event EventHandler ApplicationStarted;
        event CancelEventHandler Closing;
        IRegisteredModuleCollection RegisteredModules { get; }
    }

    /// <summary>The text of the host's status bar.</summary>
    public interface IStatusReportingService
    {
        string StatusText { get; set; }
    }

    /// <summary>The host's help, stood in: the topic is written to the trace and the console.</summary>
    public static class HelpUtilities
    {
        /// <summary>Shows the topic whose id is one of the constants of helpIdType; false when none has that id.</summary>
        public static bool ShowTopic(Type helpIdType, int topicId)
        {
            foreach (FieldInfo field in helpIdType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.IsLiteral && (field.FieldType == typeof(int) || field.FieldType.IsEnum) && Convert.ToInt64(field.GetRawConstantValue()) == topicId)
                {
                    Write("Help topic {} ({}) of {}", field.Name, topicId, helpIdType.FullName);
                    return true;
                }
            }
            CafeTracing.Topic.warning("No help topic {} in {}", topicId, helpIdType.FullName);
            return false;
        }

        public static void ShowTableOfContents(Type helpIdType)
        {
            Write("Help table of contents of {}", helpIdType.FullName);
        }

        private static void Write(string format, params object[] args)
        {
            CafeTracing.Topic.always(format, args);
            Console.WriteLine(TopicTracer.Fill(format, args));
        }
    }
}

namespace PELMEDEX.Cafe.Interface.Connection
{
    public interface IICSessionService
    {
        PELMEDEX.IceLib.Connection.Session Session { get; }
        event CancelEventHandler LoggingOut;
    }

    public static class ConnectionBehaviors
    {
        /// <summary>The command is unavailable while the host's session is not connected.</summary>
        public static Commands.ICommandBehavior UnavailableWhenDisconnected()
        {
            return new Host.ConnectedBehavior();
        }
    }
}

namespace PELMEDEX.Cafe.Interface.Access
{
    public class LicenseAccessDescriptor
    {
        public LicenseAccessDescriptor(string license)
        {
            License = license;
        }

        public string License { get; private set; }
    }

    public static class AccessBehaviors
    {
        /// <summary>The content group is unavailable unless the licence server grants the descriptor's licence.</summary>
        public static IContentGroupBehavior ContentGroupUnavailableWhenAccessDenied(LicenseAccessDescriptor descriptor)
        {
            return new Host.LicenseBehavior(descriptor.License);
        }
    }
}

namespace PELMEDEX.Cafe.Interface.Persistence
{
    public enum ProfileLocation
    {
        User
    }

    public enum PutProfileOption
    {
        None
    }

    /// <summary>Profile values by section and key; a value not stored leaves the caller's value as it is.</summary>
    public interface IPersistenceService
    {
        void GetProfileValue(string section, string key, ref string value);
        void PutProfileValue(ProfileLocation location, string section, string key, string value, PutProfileOption option);
    }
}

namespace PELMEDEX.Cafe.Library
{
    public static class PathUtilities
    {
        /// <summary>The folders the host loads its assemblies from: the application's base folder and its private paths.</summary>
        public static IList<string> GetDefaultPaths()
        {
            List<string> paths = new List<string> { AppDomain.CurrentDomain.BaseDirectory };
            string privatePaths = AppDomain.CurrentDomain.RelativeSearchPath;
            if (!String.IsNullOrEmpty(privatePaths))
            {
                paths.AddRange(privatePaths.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return paths;
        }

        public static string GetFullPathRelativeToMainAppDomain(string path)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }
    }
}

namespace PELMEDEX.Cafe.Application.Commands.Standard { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Application.Navigation { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Categories.Interface { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.CategoriesModule { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.CategoriesModule.Navigation.Items { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Connection { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Content { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Content.Notification { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Content.Standard { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.ICSessionServiceModule { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Actions { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Application.Availability { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Application.Availability.Entity { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Application.Availability.Scope { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Collections { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Command { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.DialogResult { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Localization { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Notification { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Ribbon { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Session { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.Structures { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Interface.UserSettings { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Library.Actions { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Library.UI { internal static class NamespaceMarker { } }
namespace PELMEDEX.Cafe.Workspace.Navigation { internal static class NamespaceMarker { } }
