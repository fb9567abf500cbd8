using System;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    using Interface;

    /// <summary>
    /// Holds the information to associate an IDesignableObject and an IDesignerController.
    /// </summary>
    [DoXmlName("View")]
    [DoXmlAttribute("DesignableObjectId", "designableObjectId")]
    [DoXmlAttribute("MemberId"          , "memberId")]
    internal class WorkspaceView
    {
        /// <summary>
        /// The controller associated with this view.
        /// </summary>
        private DesignerControllerBase _Controller;

        /// <summary>
        /// The string MemberId of the workspace member associated with this view.
        /// </summary>
        private string _MemberId;

        /// <summary>
        /// The string DesignableObjectId of the workspace member associated with this view.
        /// </summary>
        private string _DesignableObjectId;

        /// <summary>
        /// Gets the controller associated with this view.
        /// </summary>
        public DesignerControllerBase Controller
        {
            get
            {
                return _Controller;
            }
            private set
            {
                _Controller = value;
            }
        }

        /// <summary>
        /// Gets the string MemberId of the workspace member used for this view.
        /// </summary>
        public string MemberId
        {
            get
            {
                // Once a controller is set, ids come from it rather than from the stored fields.
                if (_Controller != null)
                {
                    if (_Controller.WorkspaceMember != null)
                    {
                        return _Controller.WorkspaceMember.Id;
                    }
                    else
                    {
                        // A controller with no workspace member is treated as a broken state and
                        // fails loudly instead of falling back to the stored id.
                        Exception ex = new InvalidOperationException("The workspace member of the controller was null.");

                        TraceTopics.Workspace.exception(ex);

                        throw ex;
                    }
                }

                return _MemberId;
            }
            set
            {
                // The id becomes read-only once a controller exists, since the getter would no
                // longer return the stored value anyway.
                if (_Controller != null)
                {
                    Exception ex = new InvalidOperationException("The member Id of the view cannot be changed after the controller has been initialized.");

                    TraceTopics.Workspace.exception(ex);

                    throw ex;
                }

                _MemberId = value;
            }
        }

        /// <summary>
        /// Gets the string DesignableObjectId of the workspace member used for this view.
        /// </summary>
        public string DesignableObjectId
        {
            get
            {
                if (_Controller != null)
                {
                    // The designable object's id is read live from the controller and takes
                    // priority over the stored one.
                    if (_Controller.DesignableObject != null)
                    {
                        return _Controller.DesignableObject.Id;
                    }
                    else
                    {
                        Exception ex = new InvalidOperationException("The designable object of the controller was null.");

                        TraceTopics.Workspace.exception(ex);

                        throw ex;
                    }
                }

                return _DesignableObjectId;
            }
            set
            {
                // After the controller is set, the stored id would be ignored, so changing it is
                // rejected.
                if (_Controller != null)
                {
                    Exception ex = new InvalidOperationException("The designable object Id of the view cannot be changed after the controller has been initialized.");

                    TraceTopics.Workspace.exception(ex);

                    throw ex;
                }

                _DesignableObjectId = value;
            }
        }
    }
}
