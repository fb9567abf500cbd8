// Stand-in for the fax desktop client's main form; only its help call is used: it writes the help topic
// to the trace and the console.
using System;

namespace PELMEDEX.ThinFax.Desktop
{
    public static class PrimeForm
    {
        public static void ShowHelp(string topic)
        {
            i3trace_net.I3Trace.Write(i3trace_net.I3Trace.initialize_topic("Desktop"), "note", "Help topic " + topic);
            Console.WriteLine("Help: " + topic);
        }
    }
}
