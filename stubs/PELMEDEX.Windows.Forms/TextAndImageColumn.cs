// Stand-in for PELMEDEX.Windows.Forms.TextAndImageColumn and TextAndImageCell: a DataGridView text
// column whose cells draw an image to the left of their text (the cell's own image, else the
// column's).
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PELMEDEX.Windows.Forms
{
    /// <summary>
    /// Text column of <see cref="TextAndImageCell"/>s, with an image for the cells that have none.
    /// </summary>
    public class TextAndImageColumn : DataGridViewTextBoxColumn
    {
        private Image _image;

        public TextAndImageColumn()
        {
            CellTemplate = new TextAndImageCell();
        }

        public Image Image
        {
            get { return _image; }
            set
            {
                _image = value;
                if (DataGridView != null && Index >= 0)
                {
                    DataGridView.InvalidateColumn(Index);
                }
            }
        }

        public override object Clone()
        {
            TextAndImageColumn column = (TextAndImageColumn)base.Clone();
            column._image = _image;
            return column;
        }
    }

    /// <summary>
    /// Text cell drawing an image before its text; the text moves right by the image's width.
    /// </summary>
    public class TextAndImageCell : DataGridViewTextBoxCell
    {
        private const int ImageMargin = 2;
        private Image _image;

        /// <summary>
        /// The cell's image; when none is set, the owning TextAndImageColumn's image.
        /// </summary>
        public Image Image
        {
            get
            {
                TextAndImageColumn column = OwningColumn as TextAndImageColumn;
                return _image ?? (column != null ? column.Image : null);
            }
            set
            {
                _image = value;
                if (DataGridView != null && RowIndex >= 0 && ColumnIndex >= 0)
                {
                    DataGridView.InvalidateCell(this);
                }
            }
        }

        public override object Clone()
        {
            TextAndImageCell cell = (TextAndImageCell)base.Clone();
            cell._image = _image;
            return cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            Image image = Image;
            if (image == null)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                return;
            }

            Padding padding = cellStyle.Padding;
            DataGridViewCellStyle textStyle = new DataGridViewCellStyle(cellStyle);
            textStyle.Padding = new Padding(padding.Left + image.Width + 2 * ImageMargin, padding.Top, padding.Right, padding.Bottom);
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, textStyle, advancedBorderStyle, paintParts);

            if ((paintParts & DataGridViewPaintParts.ContentForeground) != 0)
            {
                GraphicsContainer container = graphics.BeginContainer();
                graphics.SetClip(cellBounds);
                graphics.DrawImage(image, new Rectangle(cellBounds.X + padding.Left + ImageMargin,
                    cellBounds.Y + (cellBounds.Height - image.Height) / 2, image.Width, image.Height));
                graphics.EndContainer(container);
            }
        }
    }
}
