/*
 * Holds a color and an integer width for an annotation pen, both set by the constructor and
 * changeable later through read-write properties.
 */
using System.Drawing;

namespace PELMEDEX.ThinFax.Config
{
    public class AnnotationPenInfo
    {
        #region Properties

        private Color _Color;
        /// <summary>
        /// Any int is accepted, including zero or negative values; neither the constructor nor
        /// PenWidth checks its range.
        /// </summary>
        private int _Width;
        #endregion

        #region Construction

        public AnnotationPenInfo(Color color, int width)
        {
            _Color = color;
            _Width = width;
        }
        #endregion

        #region Public properties

        public Color PenColor
        {
            get { return _Color; }
            set { _Color = value; }
        }

        public int PenWidth
        {
            get { return _Width; }
            set { _Width = value; }
        }
        #endregion
    }
}
