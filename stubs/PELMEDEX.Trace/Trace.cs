// Stand-in for the tracing library that both parts use (TopicTracer, ScopeTrace, i3trace_net.I3Trace).
// Every line goes to one trace file; the setting PELMEDEX_TRACE_FILE (an environment variable) names it,
// by default PELMEDEX.trace.log in the temporary folder. Formats use "{}" placeholders, filled in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace i3trace_net
{
    public static class I3Trace
    {
        private static readonly object _lock = new object();
        private static readonly List<string> _topics = new List<string>();
        private static bool _sinksInitialized;

        public static string TraceFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("PELMEDEX_TRACE_FILE");
                return String.IsNullOrEmpty(file) ? Path.Combine(Path.GetTempPath(), "PELMEDEX.trace.log") : file;
            }
        }

        public static int initialize_topic(string topicName)
        {
            lock (_lock)
            {
                int handle = _topics.IndexOf(topicName);
                if (handle < 0)
                {
                    _topics.Add(topicName);
                    handle = _topics.Count - 1;
                }
                return handle;
            }
        }

        public static void initialize_default_sinks()
        {
            lock (_lock)
            {
                _sinksInitialized = true;
            }
        }

        public static bool DefaultSinksInitialized
        {
            get { lock (_lock) { return _sinksInitialized; } }
        }

        public static string TopicName(int handle)
        {
            lock (_lock)
            {
                return handle >= 0 && handle < _topics.Count ? _topics[handle] : "?";
            }
        }

        public static void Write(int handle, string level, string text)
        {
            string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}: {4}{5}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, TopicName(handle), level, text, Environment.NewLine);
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(TraceFile, line);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}

/// <summary>
/// The workspace module calls I3Trace.initialize_topic without the namespace.
/// </summary>
public static class I3Trace
{
    public static int initialize_topic(string topicName)
    {
        return i3trace_net.I3Trace.initialize_topic(topicName);
    }

    public static void initialize_default_sinks()
    {
        i3trace_net.I3Trace.initialize_default_sinks();
    }
}

public abstract class TopicTracer
{
    public abstract int get_handle();

    public ScopeTrace scope()
    {
        return scope("scope");
    }

    public ScopeTrace scope(string scopeName)
    {
        return new ScopeTrace(this, scopeName);
    }

    public void always(string format, params object[] args) { Write("always", format, args); }
    public void error(string format, params object[] args) { Write("error", format, args); }
    public void warning(string format, params object[] args) { Write("warning", format, args); }
    public void status(string format, params object[] args) { Write("status", format, args); }
    public void note(string format, params object[] args) { Write("note", format, args); }
    public void verbose(string format, params object[] args) { Write("verbose", format, args); }

    public void exception(Exception ex)
    {
        Write("exception", "{}", new object[] { ex });
    }

    public void exception(Exception ex, string format, params object[] args)
    {
        Write("exception", Fill(format, args) + ": {}", new object[] { ex });
    }

    internal void Write(string level, string format, object[] args)
    {
        i3trace_net.I3Trace.Write(get_handle(), level, Fill(format, args));
    }

    /// <summary>
    /// Fills the "{}" placeholders of a format left to right; arguments beyond them are appended.
    /// </summary>
    public static string Fill(string format, params object[] args)
    {
        StringBuilder text = new StringBuilder();
        int next = 0;
        int position = 0;
        format = format ?? String.Empty;
        args = args ?? new object[0];
        while (position < format.Length)
        {
            int placeholder = format.IndexOf("{}", position, StringComparison.Ordinal);
            if (placeholder < 0 || next >= args.Length)
            {
                text.Append(format, position, format.Length - position);
                break;
            }
            text.Append(format, position, placeholder - position);
            text.Append(args[next++] ?? "(null)");
            position = placeholder + 2;
        }
        for (; next < args.Length; next++)
        {
            text.Append(' ').Append(args[next] ?? "(null)");
        }
        return text.ToString();
    }
}

public sealed class ScopeTrace : IDisposable
{
    private readonly TopicTracer _tracer;
    private readonly string _name;

    internal ScopeTrace(TopicTracer tracer, string name)
    {
        _tracer = tracer;
        _name = name;
        _tracer.Write("scope", "enter {}", new object[] { name });
    }

    public void Dispose()
    {
        _tracer.Write("scope", "leave {}", new object[] { _name });
    }
}

namespace PELMEDEX.Logging
{
    /// <summary>Holds the namespace that the fax configuration library imports.</summary>
    internal static class NamespaceMarker { }
}
