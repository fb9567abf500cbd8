/*
 * Base dialog for choosing a revision of the first member selected in an OpenPrompt. The
 * constructor takes that member, seeds Revision with its current Version, and subscribes to
 * session connection changes so the dialog closes if the connection goes down. Subclasses attach
 * the FormClosed handler, which undoes that subscription. They check candidate revisions against
 * the shared flow cache before storing them in Revision.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class OpenBaseRevisionPrompt : Form
    {
        #region Fields

        /// <summary>
        /// Static, so every prompt shares one environment; its Session raises the event subscribed
        /// in the constructor.
        /// </summary>
        protected static readonly IProcessAutomationEnvironment ProcessAutomationEnvironment =
            PELMEDEX.ProcessAutomation.Core.ProcessAutomationEnvironment.GetInstance();

        protected OpenPrompt _openPrompt;
        protected Version _revision;

        protected IWorkspaceMember _selectedMember;

        /// <summary>
        /// Resolved when each instance is created; subclasses use it to list versions and to
        /// confirm that a version exists.
        /// </summary>
        protected IFlowCache _FlowCache = ServicesManager.Get(typeof (IFlowCache)) as IFlowCache;
        #endregion

        #region Constructor

        public OpenBaseRevisionPrompt(OpenPrompt openPrompt)
        {
            _openPrompt = openPrompt;
            // Must be paired with the FormClosed unsubscribe, or the shared session keeps a
            // reference to the closed form.
            ProcessAutomationEnvironment.Session.ConnectionStateChanged += ConnectionStateChanged;
            // Assumes at least one selected object; any further selections are ignored.
            _selectedMember = _openPrompt.SelectedObjects[0];
            _revision = _selectedMember.Version;
        }

        #endregion

        #region Protected Methods

        protected void ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.State == ConnectionState.Down)
            {
                Close();
            }
        }

        #endregion

        #region Public Properties

        public Version Revision
        {
            get { return _revision; }
            set { _revision = value; }
        }

        #endregion

        /// <summary>
        /// Not attached here; each subclass's InitializeComponent wires it to FormClosed.
        /// </summary>
        protected void OpenBaseRevisionPrompt_FormClosed(object sender, FormClosedEventArgs e)
        {
            ProcessAutomationEnvironment.Session.ConnectionStateChanged -= ConnectionStateChanged;
        }
    }
}
