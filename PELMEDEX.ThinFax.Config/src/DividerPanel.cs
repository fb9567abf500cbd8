/*
 * A panel that draws a three-dimensional border of a chosen style on chosen sides of its client
 * area. Changing either border property triggers a repaint only when the value differs, and
 * OnPaint draws the border over the base painting.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELMEDEX.ThinFax.Config
{
	public class DividerPanel : Panel
	{
		private Border3DSide borderSide;
		private Border3DStyle border3DStyle;

		public DividerPanel()
		{
			borderSide = Border3DSide.All;
			border3DStyle = Border3DStyle.Etched;

			// The panel's own border is turned off so only the border drawn in OnPaint shows.
			BorderStyle = BorderStyle.None;
		}


		[ Bindable(true), Description("Specifies the sides of the panel to apply a three-dimensional border to."),
			Category("Border Options"), DefaultValue(Border3DSide.All)]
		public Border3DSide BorderSide
		{
			get
			{
				return this.borderSide;
			}
			set
			{
				if (this.borderSide != value)
				{
					this.borderSide = value;
					this.Invalidate();
				}
			}
		}

		[ Bindable(true), Description("Specifies the style of the three-dimensional border."),
			Category("Border Options"), DefaultValue(Border3DStyle.Etched)]
		public Border3DStyle Border3DStyle
		{
			get
			{
				return this.border3DStyle;
			}
			set
			{
				if (this.border3DStyle != value)
				{
					this.border3DStyle = value;
					this.Invalidate();
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// Drawn after base.OnPaint so the background cannot cover the border.
			ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, 
				this.border3DStyle, this.borderSide);
		}
	}
}
