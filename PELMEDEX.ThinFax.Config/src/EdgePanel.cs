using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace PELMEDEX.ThinFax.Config
{
	/// <summary>
	/// Panel painted with rounded corners. It also sets its own Region to the same shape, so the
	/// corners are cut from the window and its child controls.
	/// </summary>
	public class EdgePanel : Panel
	{
		int _radius = 15;
		/// <summary>
		/// Created once from BackColor on the first paint and reused until Dispose.
		/// </summary>
		SolidBrush _bgBrush;

		[Category("EdgePanel"), Bindable(true), Description("Radius of the circle used to round panel edges.")]
		public int EdgeRadius
		{
			get
			{
				return this._radius;
			}
			// No repaint is requested here, so a new radius shows on the next paint.
			set
			{
				this._radius = value;
			}
		}

		public EdgePanel()
			: base()
		{
		}

		protected override void Dispose ( bool disposing )
		{
			if ( disposing )
			{
				// get rid of the brush
				if ( _bgBrush != null )
					_bgBrush.Dispose();
			}
			base.Dispose ( disposing );
		}

		protected override void OnPaint( System.Windows.Forms.PaintEventArgs pe )
		{
			// create the brush if it has not been created already
			if ( _bgBrush == null )
				_bgBrush = new SolidBrush(this.BackColor);

			// set the clipping area to match
			RectangleF rect = this.ClientRectangle;
			// The shape is rebuilt on every paint from the current client size, so resizing
			// reshapes the panel.
			Region reg = GetRoundedRect(rect, this._radius);

			// set the graphics object up
			SmoothingMode oldSmoothingMode = pe.Graphics.SmoothingMode;
			pe.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			// Anti-aliasing is used only for this fill, and the caller's smoothing mode is
			// restored afterwards.
			pe.Graphics.FillRegion(this._bgBrush, reg);
			pe.Graphics.SmoothingMode = oldSmoothingMode;

			// set the region only when its shape changed: a new region redraws the window, which
			// would paint again
			if ( this.Region == null || !reg.Equals(this.Region, pe.Graphics) )
				this.Region = reg;
			else
				reg.Dispose();
		}

		private Region GetRoundedRect(RectangleF baseRect, float radius)
		{
			// if corner radius is less than or equal to zero, 
			// return the original rectangle 
			if (radius <= 0.0F)
			{
				return new Region(baseRect);
			}

			// if the corner radius is greater than or equal to 
			// half the width, or height (whichever is shorter) 
			// then return a capsule instead of a lozenge 
			if (radius >= (System.Math.Min(baseRect.Width, baseRect.Height)) / 2.0)
			{
				// A radius at or above half the shorter side can't fit four separate corners. For
				// example, a 100x40 panel with radius 20 or more becomes a capsule, while the
				// default 15 keeps rounded corners.
				return this.GetCapsule(baseRect);
			}

			// create the arc for the rectangle sides and declare a graphics path object for the drawing 
			float diameter = radius * 2.0F; 
			System.Drawing.SizeF sizeF = new System.Drawing.SizeF(diameter, diameter);
			System.Drawing.RectangleF arc = new System.Drawing.RectangleF(baseRect.Location, sizeF); 
			GraphicsPath path = new GraphicsPath();

			// top left arc 
			path.AddArc(arc, 180, 90);

			// The diameter-sized arc box moves clockwise from corner to corner, with start angles
			// 180, 270, 0 and 90, each sweeping 90 degrees. The path joins consecutive arcs with
			// the straight edges.
			arc.X = baseRect.Right - diameter;

			// top right arc 
			path.AddArc(arc, 270, 90);

			arc.Y = baseRect.Bottom - diameter;

			// bottom right arc 
			path.AddArc(arc, 0, 90);

			arc.X = baseRect.Left;

			// bottom left arc 
			path.AddArc(arc, 90, 90);
			path.CloseFigure();

			using (path)
				return new Region(path);
		}

		/// <summary>
		/// Two semicircles on the ends of the longer side, joined by straight edges. A square
		/// becomes a circle, and any exception while building also falls back to an ellipse.
		/// </summary>
		private Region GetCapsule(RectangleF baseRect)
		{
			float diameter;
			System.Drawing.RectangleF arc;
			GraphicsPath path = new GraphicsPath();

			try
			{
				// straight lines on left and right
				if (baseRect.Width > baseRect.Height)
				{
					// use a single arc for the circle on the far left
					diameter = baseRect.Height; 
					System.Drawing.SizeF sizeF = new System.Drawing.SizeF(diameter, diameter);
					arc = new System.Drawing.RectangleF(baseRect.Location, sizeF); 

					// top left arc 
					path.AddArc(arc, 90, 180);

					arc.X = baseRect.Right - diameter;

					// bottom right arc 
					path.AddArc(arc, 270, 180);
				}
					// straight lines on top and bottom
				else if (baseRect.Height > baseRect.Width)
				{
					// use a single arc for the circle on the top
					diameter = baseRect.Width; 
					System.Drawing.SizeF sizeF = new System.Drawing.SizeF(diameter, diameter);
					arc = new System.Drawing.RectangleF(baseRect.Location, sizeF); 

					// top left arc 
					path.AddArc(arc, 180, 180);

					arc.Y = baseRect.Bottom - diameter;

					// bottom right arc 
					path.AddArc(arc, 0, 180);
				}
				else
				{
					// don't test for square as we used valid comparisons above
					path.AddEllipse(baseRect);
				}
			}
			catch (System.Exception)
			{
				// throw an ellipse at it
				path.AddEllipse(baseRect);
			}
			finally
			{
				// end close figure makes sure the top part of the rectangle is closed 
				path.CloseFigure();
			}
			using (path)
				return new Region(path);
		}
	}
}
