using System.Drawing;
using System.Windows.Forms;

namespace HelperLibrary.TreeList
{
    /// <summary>
    /// Paints parts of column headers.
    /// </summary>
    public static class ColumnHeaderPainter
    {
        /// <summary>
        /// Fills a small triangle near the right edge of the header, centred vertically: pointing
        /// up for Ascending, down for Descending, and nothing for None.
        /// </summary>
        public static void DrawSortArrow(Graphics g, SortOrder sortOrder, Rectangle r, Color color)
        {
            if (sortOrder == SortOrder.None)
            {
                return;
            }

            int left = r.Right - 14, right = r.Right - 6, middle = r.Top + r.Height / 2;
            Point[] arrow;
            if (sortOrder == SortOrder.Ascending)
            {
                arrow = new Point[] { new Point(left, middle + 2), new Point(right, middle + 2), new Point((left + right) / 2, middle - 2) };
            }
            else
            {
                arrow = new Point[] { new Point(left, middle - 2), new Point(right, middle - 2), new Point((left + right) / 2, middle + 2) };
            }

            using (Brush brush = new SolidBrush(color))
            {
                g.FillPolygon(brush, arrow);
            }
        }
    }
}
