// Stand-in for IceLib's unified messaging classes: the fax server's settings, read from the stand-in
// server's faxsettings.xml (one element per setting; a missing number is not valid).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.StandIn;

namespace PELMEDEX.IceLib.UnifiedMessaging
{
    /// <summary>How a fax is delivered; the callers only store it as a number.</summary>
    public enum FaxDeliveryType
    {
    }

    public class FaxServerSettings
    {
        private readonly XmlElement _settings;

        internal FaxServerSettings(XmlElement settings)
        {
            _settings = settings;
        }

        private string Text(string name)
        {
            XmlNode node = _settings == null ? null : _settings.SelectSingleNode(name);
            return node == null ? null : node.InnerText;
        }

        private bool IsValid(string name)
        {
            int value;
            return Int32.TryParse(Text(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        private int Number(string name)
        {
            int value;
            return Int32.TryParse(Text(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private ReadOnlyCollection<string> List(string name)
        {
            List<string> items = new List<string>();
            XmlNode node = _settings == null ? null : _settings.SelectSingleNode(name);
            if (node != null)
            {
                foreach (XmlNode item in node.ChildNodes)
                {
                    if (item.NodeType == XmlNodeType.Element)
                    {
                        items.Add(item.InnerText);
                    }
                }
            }
            return items.AsReadOnly();
        }

        public ReadOnlyCollection<string> CoverPages { get { return List("CoverPages"); } }
        public ReadOnlyCollection<string> FaxGroups { get { return List("FaxGroups"); } }
        public string PageHeader { get { return Text("PageHeader"); } }
        public string DefaultFromName { get { return Text("DefaultFromName"); } }
        public string DefaultFromCompany { get { return Text("DefaultFromCompany"); } }
        public string DefaultFromFax { get { return Text("DefaultFromFax"); } }
        public string DefaultFromVoice { get { return Text("DefaultFromVoice"); } }
        public string DefaultCoverPage { get { return Text("DefaultCoverPage"); } }
        public string DefaultFaxGroup { get { return Text("DefaultFaxGroup"); } }
        public string StationId { get { return Text("StationId"); } }
        public int TransmissionSpeed { get { return Number("TransmissionSpeed"); } }
        public bool TransmissionSpeedValid { get { return IsValid("TransmissionSpeed"); } }
        public int RetryAttempts { get { return Number("RetryAttempts"); } }
        public bool RetryAttemptsValid { get { return IsValid("RetryAttempts"); } }
        public int RetryDelay { get { return Number("RetryDelay"); } }
        public bool RetryDelayValid { get { return IsValid("RetryDelay"); } }
        public int AnswerTimeout { get { return Number("AnswerTimeout"); } }
        public bool AnswerTimeoutValid { get { return IsValid("AnswerTimeout"); } }
    }

    public class UnifiedMessagingManager
    {
        private readonly Session _session;

        private UnifiedMessagingManager(Session session)
        {
            _session = session;
        }

        public static UnifiedMessagingManager GetInstance(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            return new UnifiedMessagingManager(session);
        }

        public FaxServerSettings GetFaxServerSettings()
        {
            _session.EnsureConnected();
            XmlDocument settings = Server.LoadXml("faxsettings.xml");
            return new FaxServerSettings(settings == null ? null : settings.DocumentElement);
        }
    }
}
