// Stand-in for the look of PELMEDEX.Windows.Controls: the style dictionary, loaded once. The controls
// take their style from it as their default Style (no theme dictionary, so no WPF attribute on the
// assembly, which keeps it loadable where WPF is missing).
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
