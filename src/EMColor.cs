using System.Drawing;

namespace HelperLibrary
{
    /// <summary>
    /// Contains extensions methods for Color.
    /// </summary>
    public static class EMColor
    {
        /// <summary>
        /// Returns the inverse of this colour, see ExtendedGraphics.InvertColor.
        /// </summary>
        public static Color InvertColor(this Color c)
        {
            return ExtendedGraphics.InvertColor(c);
        }
    }
}
