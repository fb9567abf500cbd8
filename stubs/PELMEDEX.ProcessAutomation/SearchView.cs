// Stand-in for the process designer framework's search sidebar view: it searches the flows loaded in the
// workspace for the consumers of an object (the flows whose IsUsed says they use it) and lists them.
using System;
using System.Windows.Forms;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Core
{
    public class SearchView : UserControl
    {
        private readonly ListBox _results = new ListBox { Dock = DockStyle.Fill };

        public SearchView()
        {
            Controls.Add(_results);
        }

        public IDesignableObject SearchObject { get; set; }

        /// <summary>The flows found by the last search.</summary>
        public ListBox.ObjectCollection Results
        {
            get { return _results.Items; }
        }

        public void StartSearch(object valueToSearchFor)
        {
            _results.Items.Clear();
            IDesignableObject designableObject = valueToSearchFor as IDesignableObject;
            IProcessAutomationService service;
            if (designableObject == null || !ProcessAutomationEnvironment.GetInstance().TryGetProcessAutomationService(out service))
            {
                return;
            }
            foreach (IWorkspaceMember member in service.Workspace.Members)
            {
                IRevisionedDesignableObject flow = member.RevisionedDesignableObject;
                if (flow != null && flow != designableObject && flow.IsUsed(designableObject))
                {
                    _results.Items.Add(flow);
                }
            }
        }
    }
}
