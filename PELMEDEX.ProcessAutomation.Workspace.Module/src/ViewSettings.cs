/*
 * Keeps one view preference, whether the right pane is active, and persists it as a small XML file
 * in the user's application-data folder. The constructor fixes the file path from the app id. Load
 * reads the flag back and Save writes it out, and both catch and trace XML errors.
 */
using System;
using System.Xml;
using System.IO;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class ViewSettings
    {
        private Boolean _ActivePaneRight = false;
        private String _SettingsFile = string.Empty;

        public ViewSettings(string appId)
        {
            // For an app id of Foo, the file is named Foo_ViewSettings, with no extension,
            // directly in the ApplicationData folder.
            _SettingsFile = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), appId + "_ViewSettings");
            TraceTopics.Workspace.status("ViewSettings: settings file: {}", _SettingsFile);
        }

        /// <summary>
        ///  Loads the view settings from the settings file.
        /// </summary>
        internal void Load()
        {
            // A missing file leaves the current values in place. Other I/O failures, such as
            // access being denied, are not caught here and reach the caller.
            try
            {
                if (File.Exists(_SettingsFile))
                {
                    using (XmlTextReader reader = new XmlTextReader(_SettingsFile))
                    {
                        reader.DtdProcessing = DtdProcessing.Prohibit;
                        reader.XmlResolver = null;
                        // Only the first Settings element after the root's start is read. If
                        // either element is missing, ActivePaneRight keeps its current value.
                        if (reader.ReadToFollowing("AttendantWorkflowViewSettings"))
                        {
                            if (reader.ReadToFollowing("Settings"))
                            {
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.Name)
                                    {
                                        case "ActivePaneRight":
                                            // Only the exact text true sets the flag; True or 1
                                            // yield false. Other attributes are ignored.
                                            ActivePaneRight = (reader.Value == "true" ? true : false);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    TraceTopics.Workspace.status("ViewSettings: file not found: {}", _SettingsFile);
                }
            }
            catch (FileNotFoundException)
            {
                TraceTopics.Workspace.status("ViewSettings: file not found: {}", _SettingsFile);
            }
            catch (XmlException ex)
            {
                TraceTopics.Workspace.exception(ex, "ViewSettings: error loading settings file: {}", _SettingsFile);
            }

        }

        /// <summary>
        /// Saves the view settings to the settings file.
        /// </summary>
        internal void Save()
        {
            try
            {
                // Creating the writer overwrites any existing file, and a null encoding makes it
                // write UTF-8. Only XmlException is caught, so I/O errors reach the caller.
                XmlTextWriter writer = new XmlTextWriter(_SettingsFile, null);

                writer.WriteStartDocument();
                writer.Formatting = Formatting.Indented;

                writer.WriteStartElement("AttendantWorkflowViewSettings");

                writer.WriteStartElement("Settings");
                writer.WriteAttributeString("ActivePaneRight", (ActivePaneRight ? "true" : "false"));
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (XmlException ex)
            {
                TraceTopics.Workspace.exception(ex, "ViewSettings: error saving settings to file: {}", _SettingsFile);
            }
        }

        public Boolean ActivePaneRight
        {
            get
            {
                return _ActivePaneRight;
            }
            set
            {
                _ActivePaneRight = value;
            }
        }
    }
}
