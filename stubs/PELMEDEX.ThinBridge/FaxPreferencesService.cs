// Stand-in for the server's side of the fax client's messages: 332 reads the user's fax preferences and
// 333 stores them. Both requests and the stored preferences are a uint count of (name, value) string pairs;
// the server keeps them in faxpreferences\<user>.xml of its data folder. Every reply starts with an error
// block; the result is below 0 when the server refuses: an unknown user, or, for a save, a user whose entry
// in users.xml is marked faxPreferencesReadOnly="true".
using System;
using System.Text;
using System.Xml;
using PELMEDEX.IceLib.StandIn;

namespace PELMEDEX.ThinBridge
{
    internal static class FaxPreferencesService
    {
        private const long ReadPreferences = 332;
        private const long SavePreferences = 333;

        internal static Message Answer(string userId, Message request)
        {
            Message reply = new Message(request.Id);
            NotifierWriter writer = reply.Payload.Writer;
            XmlElement user = Server.FindUser(userId);
            if (request.Id != ReadPreferences && request.Id != SavePreferences)
            {
                StreamErrorInformation.WriteError(writer, -1, "Unknown message " + request.Id);
            }
            else if (user == null)
            {
                StreamErrorInformation.WriteError(writer, -1, "Unknown user " + userId);
            }
            else if (request.Id == ReadPreferences)
            {
                StreamErrorInformation.WriteError(writer, 0, String.Empty);
                WritePreferences(writer, Load(userId));
            }
            else if (user.GetAttribute("faxPreferencesReadOnly") == "true")
            {
                StreamErrorInformation.WriteError(writer, -1, "The fax preferences of " + userId + " are read-only");
            }
            else
            {
                Store(userId, request.Payload.Reader);
                StreamErrorInformation.WriteError(writer, 0, String.Empty);
            }
            return reply;
        }

        private static string FileName(string userId)
        {
            return userId.ToLowerInvariant() + ".xml";
        }

        private static XmlDocument Load(string userId)
        {
            XmlDocument document = new XmlDocument();
            byte[] data = Server.ReadFile("faxpreferences", FileName(userId));
            if (data == null)
            {
                document.AppendChild(document.CreateElement("preferences"));
            }
            else
            {
                document.LoadXml(Encoding.UTF8.GetString(data));
            }
            return document;
        }

        private static void WritePreferences(NotifierWriter writer, XmlDocument preferences)
        {
            XmlNodeList items = preferences.DocumentElement.SelectNodes("preference");
            writer.Write((uint)items.Count);
            foreach (XmlElement item in items)
            {
                writer.Write(item.GetAttribute("name"));
                XmlAttribute value = item.GetAttributeNode("value");
                writer.Write(value == null ? null : value.Value);
            }
        }

        /// <summary>Replaces the stored preferences with the request's; a null value is kept without a value attribute.</summary>
        private static void Store(string userId, NotifierReader reader)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("preferences");
            document.AppendChild(root);
            uint count = reader.ReadUInt32();
            for (uint i = 0; i < count; i++)
            {
                XmlElement item = document.CreateElement("preference");
                item.SetAttribute("name", reader.ReadString());
                string value = reader.ReadString();
                if (value != null)
                {
                    item.SetAttribute("value", value);
                }
                root.AppendChild(item);
            }
            Server.WriteFile(Encoding.UTF8.GetBytes(document.OuterXml), "faxpreferences", FileName(userId));
        }
    }
}
