using System.Collections.Generic;
using System.ComponentModel;

namespace HelperLibrary.TreeList
{
    /// <summary>
    /// A row of a TreeListView, holding one cell a column.
    /// </summary>
    [TypeConverter(typeof(NodeConverter))]
    public class Node
    {
        private List<NodeCell> cells = new List<NodeCell>();

        public Node(string caption)
        {
            this[0].Caption = caption;
        }

        /// <summary>
        /// The cell at index; cells up to index are made empty when the node has fewer.
        /// </summary>
        public NodeCell this[int index]
        {
            get
            {
                while (this.cells.Count <= index)
                {
                    this.cells.Add(new NodeCell());
                }
                return this.cells[index];
            }
        }
    }
}
