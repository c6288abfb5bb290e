/*
 * Paints a plain table: one header row of column captions, with one text row per node beneath it,
 * and columns laid left to right at their own widths. Columns and Nodes are fixed collections that
 * callers and the designer fill in place. OnPaint reads both on every repaint.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace HelperLibrary.TreeList
{
    /// <summary>
    /// Shows its Columns as a header row and each of its Nodes as a row of cells under them.
    /// </summary>
    public class TreeListView : Control
    {
        /// <summary>
        /// Created once and never replaced. Since these properties have only getters, the designer
        /// serializes their contents into these same instances.
        /// </summary>
        private TreeListColumnCollection columns = new TreeListColumnCollection();
        private NodeCollection nodes = new NodeCollection();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TreeListColumnCollection Columns
        {
            get { return this.columns; }
        }

        [Editor(typeof(NodeCollectionEditor), typeof(UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public NodeCollection Nodes
        {
            get { return this.nodes; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Every row, header included, is the font height plus 4 pixels, for example 17 for a
            // 13-pixel font. Node j is drawn at y = (j + 1) * rowHeight.
            int rowHeight = this.Font.Height + 4;
            int x = 0;

            for (int i = 0; i < this.columns.Count; i++)
            {
                Rectangle header = new Rectangle(x, 0, this.columns[i].Width, rowHeight);
                e.Graphics.FillRectangle(SystemBrushes.Control, header);
                e.Graphics.DrawRectangle(SystemPens.ControlDark, header);
                TextRenderer.DrawText(e.Graphics, this.columns[i].Caption, this.Font, header, this.ForeColor, TextFormatFlags.VerticalCenter);

                // Each node is a row under the header; its cell i stands under column i.
                for (int j = 0; j < this.nodes.Count; j++)
                {
                    Rectangle cell = new Rectangle(x, (j + 1) * rowHeight, this.columns[i].Width, rowHeight);
                    // Indexing a node that has fewer cells than there are columns adds empty cells
                    // to that node while painting.
                    TextRenderer.DrawText(e.Graphics, this.nodes[j][i].Caption, this.Font, cell, this.ForeColor, TextFormatFlags.VerticalCenter);
                }
                x += this.columns[i].Width;
            }
        }
    }
}
