// Stand-in for the look of PELMEDEX.Windows.Controls: the style dictionary, loaded with the first
// control. Each control sets its style from it when made (a Style set in XAML replaces it). There is
// no theme dictionary, as its WPF attribute on the assembly would upset loading where WPF is missing.
namespace PELMEDEX.Windows.Controls.Themes
{
    internal partial class Styles
    {
        private static Styles _instance;

        private Styles()
        {
            InitializeComponent();
        }

        public static Styles Instance
        {
            get { return _instance ?? (_instance = new Styles()); }
        }
    }
}
