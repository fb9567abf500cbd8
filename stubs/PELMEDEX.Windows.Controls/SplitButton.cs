// Stand-in for PELMEDEX.Windows.Controls.SplitButton: a WPF button with a drop-down arrow at its right;
// a click on the button part clicks it, a press on the arrow opens DropDownMenu below the button.
// Its look is in Themes/Styles.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PELMEDEX.Windows.Controls.Themes;

namespace PELMEDEX.Windows.Controls
{
    /// <summary>
    /// Button with a drop-down menu.
    /// </summary>
    [TemplatePart(Name = "PART_DropDown", Type = typeof(UIElement))]
    public class SplitButton : Button
    {
        public static readonly DependencyProperty DropDownMenuProperty =
            DependencyProperty.Register("DropDownMenu", typeof(ContextMenu), typeof(SplitButton));

        private UIElement _dropDown;

        public SplitButton()
        {
            Style = (Style)Styles.Instance[typeof(SplitButton)];
            DropDownMenu = new ContextMenu();
        }

        /// <summary>
        /// The menu opened by the arrow; an empty menu at first.
        /// </summary>
        public ContextMenu DropDownMenu
        {
            get { return (ContextMenu)GetValue(DropDownMenuProperty); }
            set { SetValue(DropDownMenuProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (_dropDown != null)
            {
                _dropDown.MouseLeftButtonDown -= OnDropDownMouseLeftButtonDown;
            }
            base.OnApplyTemplate();
            _dropDown = GetTemplateChild("PART_DropDown") as UIElement;
            if (_dropDown != null)
            {
                _dropDown.MouseLeftButtonDown += OnDropDownMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Opens the menu; handling the press keeps the button from being clicked.
        /// </summary>
        private void OnDropDownMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenu menu = DropDownMenu;
            if (menu != null)
            {
                menu.PlacementTarget = this;
                menu.Placement = PlacementMode.Bottom;
                menu.IsOpen = true;
            }
            e.Handled = true;
        }
    }
}
