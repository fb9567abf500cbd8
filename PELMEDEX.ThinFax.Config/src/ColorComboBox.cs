using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELMEDEX.ThinFax.Config
{
	/// <summary>
	/// Owner-drawn combo whose items are color name strings. Each row is painted as a swatch,
	/// optionally followed by the color's name, or its RGB values when it is not a known color.
	/// </summary>
	public class ColorComboBox : ComboBox
	{
		public enum DisplayColors
		{
			None,
			AllKnown,
			WebOnly,
			SystemOnly
		}

		private bool _hideText = true;

		// can't call the property DefaultColor because there is a conflict
		// in the generated form.designer.cs file
		private bool _defaultColorSelected;
		private Color _defaultColor;

		////////////////////////
		/// Public Properties
		/// 

		private DisplayColors _Colors = DisplayColors.AllKnown;
		[Browsable(false)]
		public Color SelectedColor
		{
			get
			{
				try
				{
					// With no selection SelectedIndex is -1, the indexer throws
					// ArgumentOutOfRangeException, and the getter falls back to the control's
					// BackColor.
					string sColor = (string) this.Items[this.SelectedIndex];
					return GetColorFromString(sColor);
				}
				catch ( ArgumentOutOfRangeException )
				{
					return this.BackColor;
				}
			}
			set
			{
				// Items are filled only in OnHandleCreated, so a color set before then is stored
				// and applied after the fill. Selecting it now would lose it to the later
				// population.
				if (!this.IsHandleCreated)
				{
					// postpone color selection until control is ready
					_defaultColorSelected = true;
					_defaultColor = value;
				}
				else
				{
					// Items are matched by name. A color with no known name has a hex ARGB name,
					// so it is appended once and then found by that name.
					int index = this.Items.IndexOf(value.Name);

					if (index == -1)
					{
						// color item does not exist so add it
						index = this.Items.Add(value.Name);
					}

					this.SelectedIndex = index;
				}
			}
		}

		/// <summary>
		/// allow the user to toggle whether text is shown next to the swatch
		/// </summary>
		[Bindable(true), Category("ColorCombobox"), Description("Should text be shown next to the color swatch.")]
		public bool HideText
		{
			get
			{
				return _hideText;
			}
			set
			{
				_hideText = value;
			}
		}

		/// <summary>
		/// specify either system "known" colors, web colors or none (constructor).
		/// </summary>
		[Category("ColorCombobox"), Bindable(true), Description("The colors to auto-populate the control with.")]
		public DisplayColors Colors
		{
			get
			{
				return _Colors;
			}
			set
			{
				_Colors = value;
			}
		}


		public void ResetColors()
		{
			_Colors = DisplayColors.AllKnown;
		}

		/// <summary>
		/// The designer writes Colors only when it differs from AllKnown, and ResetColors restores
		/// that value. The setting takes effect only when the handle is created.
		/// </summary>
		public bool ShouldSerializeColors()
		{
			return (_Colors != DisplayColors.AllKnown);
		}


		////////////////////
		/// Constructor
		/// 
		///   
		public ColorComboBox() : base()
		{
			DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;

			this.DrawItem += new DrawItemEventHandler(this.OnDrawItem);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);

			// a recreated handle keeps the items and the selection of the old one
			if ( this.RecreatingHandle )
				return;

			if (_Colors != DisplayColors.None)
			{
				if ( !this.DesignMode )
				{
					Array arrE = Enum.GetValues(typeof(KnownColor));
					IEnumerator myEnum = arrE.GetEnumerator();

					while ( myEnum.MoveNext() )
					{
						Color c = Color.FromKnownColor((KnownColor) myEnum.Current);

						// SystemOnly and WebOnly split the known colors on IsSystemColor, so each
						// known color is in exactly one of them.
						if (( _Colors == DisplayColors.AllKnown ) || ( _Colors == DisplayColors.SystemOnly && c.IsSystemColor ) ||
							( _Colors == DisplayColors.WebOnly && !c.IsSystemColor ) )
						{
							this.Items.Add(GetStringFromColor(c));
						}
					}
				}
			}

			if ( !this.DesignMode )
			{
				if ( _defaultColorSelected )
				{
					int index = this.Items.IndexOf(_defaultColor.Name);

					if (index == -1)
					{
						// color item does not exist so add it
						index = this.Items.Add(_defaultColor.Name);
					}

					this.SelectedIndex = index;
					_defaultColorSelected = false;
				}
				else
				{
					if ( this.Items.Count > 0 )
						this.SelectedIndex = 0;
				}
			}
		}

		private void OnDrawItem(object sender, DrawItemEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle rect = e.Bounds;

			// paint the background
			e.DrawBackground();

			try
			{
				// determine the color and get the string name
				string itemText = (string) this.Items[e.Index];
				Color itemColor = GetColorFromString(itemText);
				SolidBrush b = new SolidBrush(itemColor);

				// get a square that fits in the bounds of the item
				int oddPixel = rect.Height % 2;
				// Odd heights are trimmed by one pixel before the inflate. For example, a 17-pixel
				// row becomes 16, then 14 after the inflate, giving a 28-pixel-wide swatch.
				if ( oddPixel != 0 )
				{
					rect.Height -= oddPixel;
				}

				// draw inside a border so nothing gets clipped when the text follows
				rect = Rectangle.Inflate(rect, -1, -1);

				if ( _hideText )
				{
					g.FillRectangle(b, rect);
					g.DrawRectangle(Pens.Black, rect);
				}
				else
				{
					// draw the swatch
					rect.Width = rect.Height * 2;
					g.FillRectangle(b, rect);
					g.DrawRectangle(Pens.Black, rect);
			
					b.Dispose();
					// For the 17-pixel row the swatch ends 29 pixels in, so the text starts 30
					// pixels from the row's left edge.
					int spaceForSwatch = rect.Width + 2; // the 2 is to match the inflate above

					// set back to the whole rect
					rect = e.Bounds;
					// and move it over to make space for the fill area
					rect.X += spaceForSwatch;
					rect.Width -= spaceForSwatch; // make sure the text doesn't get cut off

					// and draw the text into the shifted and shrunk rectangle
					b = new SolidBrush(e.ForeColor);

					// in case this is *not* a system color
					if ( !itemColor.IsKnownColor )
					{
						itemText = string.Format("{0}, {1}, {2}", 
							itemColor.R,
							itemColor.G,
							itemColor.B);
					}

					g.DrawString(itemText, e.Font, b, rect);
				}

				b.Dispose();
			}
			catch ( ArgumentOutOfRangeException )
			{
				// do nothing
			}
			finally
			{
				// Runs even when painting the row threw, for example with Index -1 on an empty
				// list, so focus is always shown.
				e.DrawFocusRectangle();
			}
		}

		private void OnSelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Select any text in the control.  This prevents the Text Control from
			// displaying long color names.
			if ( _hideText )
			{

				SelectionStart = 0;
				SelectionLength = 0;
			}
		}

		private void OnDropDown(object sender, System.EventArgs e)
		{
			this.OnSelectedIndexChanged(sender, e);
		}

		private string GetStringFromColor(Color color)
		{
			return color.Name;
		}

		private Color GetColorFromString(string strColorName)
		{
			Color rtn = Color.FromName(strColorName);

			// Color.FromName yields an unknown color for any name it doesn't match. Such names are
			// expected to be hex ARGB, for example "ff123456", and anything else throws
			// FormatException here.
			if (!rtn.IsKnownColor)
			{
				// it's a web color
				int nColor = Convert.ToInt32(strColorName, 16);
				rtn = Color.FromArgb(nColor);
			}

			return rtn;
		}
	}
}
