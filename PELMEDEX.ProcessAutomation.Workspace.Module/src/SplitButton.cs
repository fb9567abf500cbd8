using System.Drawing;
using System.Windows.Forms;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// A button with a drop-down arrow at its right edge: a click on the arrow shows the button's
    /// ContextMenuStrip below it; a click elsewhere is a plain click.
    /// </summary>
    public class SplitButton : Button
    {
        private const int SplitWidth = 18;

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            if (mevent.Button == MouseButtons.Left && ContextMenuStrip != null && mevent.X >= Width - SplitWidth)
            {
                ContextMenuStrip.Show(this, new Point(0, Height));
                return;
            }
            base.OnMouseUp(mevent);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            int x = Width - SplitWidth;
            int y = Height / 2 - 2;
            Color color = Enabled ? ForeColor : SystemColors.GrayText;
            using (Pen pen = new Pen(SystemColors.ControlDark))
            {
                pevent.Graphics.DrawLine(pen, x, 4, x, Height - 5);
            }
            using (Brush brush = new SolidBrush(color))
            {
                pevent.Graphics.FillPolygon(brush, new[] { new Point(x + 5, y), new Point(x + 13, y), new Point(x + 9, y + 4) });
            }
        }
    }
}
