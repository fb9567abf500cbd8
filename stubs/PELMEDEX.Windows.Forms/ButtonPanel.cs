// Stand-in for PELMEDEX.Windows.Forms.ButtonPanel and ButtonPanelButton: the strip along the bottom
// of a dialog that holds its buttons (OK, Cancel, ...) side by side at the right, in the order of their
// AbsolutePosition, under an optional divider line.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PELMEDEX.Windows.Forms
{
    /// <summary>
    /// Panel docked at the bottom of a dialog laying out its buttons from the right edge.
    /// </summary>
    public class ButtonPanel : Panel, ISupportInitialize
    {
        private const int Gap = 8;
        private const int DividerHeight = 2;
        private readonly ButtonCollection _buttons;
        private bool _showDivider = true;

        public ButtonPanel()
        {
            _buttons = new ButtonCollection(this);
            Dock = DockStyle.Bottom;
            Height = 23 + 2 * Gap + DividerHeight;
        }

        /// <summary>
        /// The buttons of the panel; adding one places it on the panel.
        /// </summary>
        public Collection<ButtonPanelButton> Buttons
        {
            get { return _buttons; }
        }

        /// <summary>
        /// Whether an etched line is drawn along the top edge. Default true.
        /// </summary>
        [DefaultValue(true)]
        public bool ShowDivider
        {
            get { return _showDivider; }
            set
            {
                _showDivider = value;
                PerformLayout();
                Invalidate();
            }
        }

        public void BeginInit()
        {
            SuspendLayout();
        }

        public void EndInit()
        {
            ResumeLayout(true);
        }

        /// <summary>
        /// Places the buttons right to left, the highest AbsolutePosition rightmost, centred in the
        /// height below the divider.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int top = _showDivider ? DividerHeight : 0;
            int right = ClientSize.Width - Gap;
            foreach (ButtonPanelButton button in _buttons.OrderByDescending(b => b.AbsolutePosition))
            {
                right -= button.Width;
                button.Location = new Point(right, top + (ClientSize.Height - top - button.Height) / 2);
                right -= Gap;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_showDivider)
            {
                e.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, Width, 0);
                e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, 1, Width, 1);
            }
        }

        /// <summary>
        /// Keeps the panel's controls in step with its button list.
        /// </summary>
        private sealed class ButtonCollection : Collection<ButtonPanelButton>
        {
            private readonly ButtonPanel _owner;

            public ButtonCollection(ButtonPanel owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, ButtonPanelButton item)
            {
                base.InsertItem(index, item);
                _owner.Controls.Add(item);
            }

            protected override void SetItem(int index, ButtonPanelButton item)
            {
                _owner.Controls.Remove(this[index]);
                base.SetItem(index, item);
                _owner.Controls.Add(item);
            }

            protected override void RemoveItem(int index)
            {
                _owner.Controls.Remove(this[index]);
                base.RemoveItem(index);
            }

            protected override void ClearItems()
            {
                foreach (ButtonPanelButton button in this)
                {
                    _owner.Controls.Remove(button);
                }
                base.ClearItems();
            }
        }
    }

    /// <summary>
    /// A button of a <see cref="ButtonPanel"/>.
    /// </summary>
    public class ButtonPanelButton : Button
    {
        private int _absolutePosition;

        /// <summary>
        /// The button's place in the panel's order, counted from the left.
        /// </summary>
        [DefaultValue(0)]
        public int AbsolutePosition
        {
            get { return _absolutePosition; }
            set
            {
                _absolutePosition = value;
                if (Parent != null)
                {
                    Parent.PerformLayout();
                }
            }
        }
    }
}
