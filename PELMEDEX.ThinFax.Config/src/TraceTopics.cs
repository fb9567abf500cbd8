using PELMEDEX.Logging;

namespace PELMEDEX.ThinFax.Config
{
    /// <summary>
    /// Tracer for the "Config" topic; the handle is registered once when the class is first used.
    /// </summary>
    public class TraceConfigTopic : TopicTracer
    {
        #region Properties

        public override int get_handle()
        {
            return hdl;
        }

        #endregion

        #region Construction

        public TraceConfigTopic()
        {
        }

        #endregion

        // The topic handle.
        public static int hdl = i3trace_net.I3Trace.initialize_topic("Config");
    }
    /// <summary>
    /// This class manages all of the trace log topics.  It provides
    /// one instance of the topic tracer for every topic that it may
    /// possibly trace.  For classes that are well structured, there will
    /// be a one-to-one mapping between a class and a topic tracer.
    /// </summary>
    public static class TraceTopics
    {
        #region Construction

        /// <summary>
        /// Running Init here ensures default sinks exist before any topic tracer is used through
        /// this class.
        /// </summary>
        static TraceTopics()
        {
            Init();
        }

        #endregion

        #region Interface

        /// <summary>
        /// Repeated calls do nothing after the first; the flag is not synchronized across threads.
        /// </summary>
        public static void Init()
        {
            if (!_Init)
            {
                i3trace_net.I3Trace.initialize_default_sinks();

                _Init = true;
            }
        }

        #endregion

        #region Data

        private static bool _Init = false;

        // The individual topic tracers.
        private static TraceConfigTopic _Config = new TraceConfigTopic();

        #endregion

        #region Properties

        #region Config

        public static TraceConfigTopic Config
        {
            get { return _Config; }
        }
        #endregion
        #endregion
    }
}
