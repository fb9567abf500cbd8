// Stand-in for the process designer framework's search sidebar view (WPF): it searches the flows for the
// consumers of an object.
using System;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Core
{
    public class SearchView : System.Windows.Controls.UserControl
    {
        public IDesignableObject SearchObject { get; set; }

        public void StartSearch(object valueToSearchFor)
        {
            throw new NotImplementedException();
        }
    }
}
