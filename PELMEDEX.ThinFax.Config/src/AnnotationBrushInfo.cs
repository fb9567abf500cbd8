/*
 * Holds a color and a byte alpha for an annotation brush, both set by the constructor and
 * changeable later through read-write properties.
 */
using System.Drawing;

namespace PELMEDEX.ThinFax.Config
{
    public class AnnotationBrushInfo
    {
        #region Properties

        private Color _Color;

        /// <summary>
        /// Stored apart from the alpha channel a Color carries; nothing here merges the two.
        /// </summary>
        private byte _Alpha;

        #endregion

        #region Construction

        public AnnotationBrushInfo(Color color, byte alpha)
        {
            _Color = color;
            _Alpha = alpha;
        }
        #endregion

        #region Public properties

        public Color BrushColor
        {
            get { return _Color; }
            set { _Color = value; }
        }

        public byte BrushAlpha
        {
            get { return _Alpha; }
            set { _Alpha = value; }
        }

        #endregion
    }
}
