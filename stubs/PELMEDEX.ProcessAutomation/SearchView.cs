// Stand-in for the process designer framework's search sidebar view: it searches the flows for the
// consumers of an object.
using System;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Core
{
    public class SearchView : System.Windows.Forms.UserControl
    {
        public IDesignableObject SearchObject { get; set; }

        public void StartSearch(object valueToSearchFor)
        {
            throw new NotImplementedException();
        }
    }
}
