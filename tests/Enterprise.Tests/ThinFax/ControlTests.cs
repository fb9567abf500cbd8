/*
 * Tests the ThinFax configuration controls by painting them into bitmaps and reading back pixels
 * and regions, with no screen needed for most tests. The three private subclasses expose the
 * protected paint hooks so a test can draw a control straight into its own Graphics. The colour
 * combo box tests check which names are listed once the handle exists, and how SelectedColor
 * behaves before and after that. The EdgePanel tests check that its Region is cut to rounded
 * corners. The DividerPanel test checks which border rows get painted. Only the EdgePanel form
 * test shows a real window, and it pumps messages so painting happens.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELMEDEX.ThinFax.Config;
using Xunit;
using DisplayColors = PELMEDEX.ThinFax.Config.ColorComboBox.DisplayColors;

namespace Enterprise.Tests.ThinFax
{
    public class ControlTests
    {
        /// <summary>
        /// Calls the protected OnDrawItem so a test can draw one list row into a bitmap of its own.
        /// </summary>
        private sealed class PaintedColorComboBox : ColorComboBox
        {
            public void Draw(DrawItemEventArgs e) { OnDrawItem(e); }
        }

        private sealed class PaintedEdgePanel : EdgePanel
        {
            /// <summary>
            /// The clip rectangle is the whole client area, so the full panel is painted and its
            /// region gets built.
            /// </summary>
            public void Draw(Graphics g) { OnPaint(new PaintEventArgs(g, ClientRectangle)); }
        }

        private sealed class PaintedDividerPanel : DividerPanel
        {
            public void Draw(Graphics g) { OnPaint(new PaintEventArgs(g, ClientRectangle)); }
        }

        [Theory]
        [InlineData(DisplayColors.None, false, false)]
        [InlineData(DisplayColors.AllKnown, true, true)]
        [InlineData(DisplayColors.WebOnly, true, false)]
        [InlineData(DisplayColors.SystemOnly, false, true)]
        public void ColourSetsAreListedWhenTheHandleIsCreated(DisplayColors colors, bool web, bool system)
        {
            // Colors is set before any handle exists, so the items list has to stay empty until
            // CreateControl fills it.
            using (ColorComboBox box = new ColorComboBox { Colors = colors })
            {
                Assert.Empty(box.Items);
                box.CreateControl();
                Assert.Equal(web, box.Items.Contains("Red"));
                Assert.Equal(system, box.Items.Contains("Control"));
                // When both sets are listed, every KnownColor value must appear exactly once. For
                // the other sets this line pins no count.
                Assert.Equal(web && system ? Enum.GetValues(typeof(KnownColor)).Length : box.Items.Count, box.Items.Count);
                // With nothing listed, SelectedColor falls back to the box's BackColor. Otherwise
                // it is the colour named by the first item.
                Assert.Equal(colors == DisplayColors.None ? box.BackColor : Color.FromName((string)box.Items[0]), box.SelectedColor);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SelectedColorIsAppliedBeforeOrAfterTheHandleExistsAndUnknownColoursAreAdded(bool handleFirst)
        {
            Color custom = Color.FromArgb(0x12, 0x34, 0x56);
            using (ColorComboBox box = new ColorComboBox { Colors = DisplayColors.WebOnly })
            {
                if (handleFirst)
                {
                    box.CreateControl();
                }
                // With handleFirst false, the colour is set while there is no handle yet, so the
                // box has to hold it until CreateControl runs on the next line.
                box.SelectedColor = custom;
                box.CreateControl();
                // A colour with no known name is added as its ARGB hex string: alpha ff, then 12,
                // 34, 56 gives "ff123456".
                Assert.Equal("ff123456", box.SelectedItem);
                Assert.Equal(custom.ToArgb(), box.SelectedColor.ToArgb());
                int count = box.Items.Count;
                box.SelectedColor = Color.Red;
                box.SelectedColor = custom;
                // Picking the same custom colour again must reuse the added item rather than add a
                // second one.
                Assert.Equal(count, box.Items.Count);
                box.SelectedColor = Color.Red;
                Assert.Equal(Color.Red, box.SelectedColor);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ItemsAreDrawnAsASwatchWithOrWithoutText(bool hideText)
        {
            using (PaintedColorComboBox box = new PaintedColorComboBox { HideText = hideText })
            using (Bitmap row = new Bitmap(100, 17))
            using (Graphics g = Graphics.FromImage(row))
            {
                box.Items.Add("ff0000ff");
                // The row is 100 by 17 with a black foreground and white background, so dark
                // pixels can only come from text.
                box.Draw(new DrawItemEventArgs(g, SystemFonts.DefaultFont, new Rectangle(0, 0, 100, 17), 0, DrawItemState.None, Color.Black, Color.White));

                int blue = Color.Blue.ToArgb();
                // Pixel (10, 8) lies in the swatch at the left, which is blue whether or not text
                // is drawn.
                Assert.Equal(blue, row.GetPixel(10, 8).ToArgb());
                // Pixel (60, 8) is blue only when HideText lets the swatch fill the whole row.
                Assert.Equal(hideText, row.GetPixel(60, 8).ToArgb() == blue);
                // Scans x 31 to 98 and y 2 to 14 for a pixel that is not swatch blue and has red
                // below 128, which would be the black text.
                bool text = Enumerable.Range(31, 68).Any(x => Enumerable.Range(2, 13).Any(y => row.GetPixel(x, y).ToArgb() != blue && row.GetPixel(x, y).R < 128));
                Assert.Equal(!hideText, text);
            }
        }

        [Theory]
        [InlineData(15, 1, 1, false)]
        [InlineData(15, 5, 5, true)]
        [InlineData(20, 5, 5, false)]
        [InlineData(20, 50, 1, true)]
        [InlineData(0, 0, 0, true)]
        public void EdgePanelCutsItsRegionToRoundedCornersOrACapsule(int radius, int x, int y, bool inside)
        {
            // The test data fit a corner circle of EdgeRadius on a 100 by 40 panel. At 15, (1, 1)
            // is about 19.8 from the centre (15, 15) and falls outside, while (5, 5) is about 14.1
            // from it and falls inside. At 20 the radius is half the height, so the ends are half
            // circles: (5, 5) is about 21.2 from (20, 20) and falls outside, while (50, 1) on the
            // straight top edge stays inside. At 0, corner (0, 0) is kept.
            using (PaintedEdgePanel panel = new PaintedEdgePanel { Size = new Size(100, 40), EdgeRadius = radius })
            using (Bitmap image = new Bitmap(100, 40))
            using (Graphics g = Graphics.FromImage(image))
            {
                panel.Draw(g);
                Assert.Equal(inside, panel.Region.IsVisible(x, y));
                Assert.True(panel.Region.IsVisible(50, 20));
            }
        }

        [Fact]
        public void EdgePanelShownInAFormSetsItsRegionOnlyWhenItsShapeChanges()
        {
            using (Form form = new Form())
            using (EdgePanel panel = new EdgePanel { Size = new Size(100, 40) })
            {
                int changes = 0;
                panel.RegionChanged += delegate { changes++; };
                form.Controls.Add(panel);
                // Twenty rounds of DoEvents with 10 ms sleeps give the form time to handle paint
                // and resize messages before counting.
                Action pump = () => { for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); } };
                form.Show();
                pump();
                panel.Invalidate();
                pump();
                // The first show sets the region once. A plain Invalidate repaints but must not
                // set it again.
                Assert.Equal(1, changes);
                panel.Size = new Size(60, 40);
                pump();
                Assert.Equal(2, changes);
                // After the resize to 60 wide, the new bottom-right corner (59, 39) must be cut
                // off, which shows the region was rebuilt for the new size.
                Assert.False(panel.Region.IsVisible(59, 39));
            }
        }

        [Theory]
        [InlineData(Border3DSide.All)]
        [InlineData(Border3DSide.Top)]
        [InlineData(Border3DSide.Bottom)]
        public void DividerPanelDrawsItsBorderOnTheChosenSides(Border3DSide side)
        {
            using (PaintedDividerPanel panel = new PaintedDividerPanel { Size = new Size(60, 20) })
            using (Bitmap image = new Bitmap(60, 20))
            using (Graphics g = Graphics.FromImage(image))
            {
                // Checks the defaults before BorderSide is changed: all sides, etched.
                Assert.Equal(Border3DSide.All, panel.BorderSide);
                Assert.Equal(Border3DStyle.Etched, panel.Border3DStyle);
                panel.BorderSide = side;
                // The magenta fill makes any pixel the panel paints easy to tell apart from the
                // background.
                g.Clear(Color.Magenta);
                panel.Draw(g);

                // Columns 5 to 54 stay clear of the side borders, so only a horizontal line counts
                // on the given row.
                Func<int, bool> drawn = y => Enumerable.Range(5, 50).Any(x => image.GetPixel(x, y).ToArgb() != Color.Magenta.ToArgb());
                Assert.Equal((side & Border3DSide.Top) != 0, drawn(0));
                Assert.Equal((side & Border3DSide.Bottom) != 0, drawn(19));
                // Border3DSide.All includes the Middle flag, so for All a line is expected at row
                // 10 as well.
                Assert.Equal((side & Border3DSide.Middle) != 0, drawn(10));
            }
        }
    }
}
