/*
 * Narrows a ListView's selected-item collection to TreeListViewItem and forwards each member to
 * the base collection.
 */
using System;
using System.Windows.Forms;

namespace System.Windows.Forms
{
    public class SelectedTreeListViewItemCollection : ListView.SelectedListViewItemCollection
    {
        public SelectedTreeListViewItemCollection(TreeListView TreeListView)
            : base(TreeListView)
        {
        }

        public new TreeListViewItem this[int index]
        {
            get
            {
                // The cast throws InvalidCastException if a selected entry is not a
                // TreeListViewItem.
                return (TreeListViewItem)base[index];
            }
        }
        public bool Contains(TreeListViewItem item)
        {
            return base.Contains(item);
        }
        public int IndexOf(TreeListViewItem item)
        {
            return base.IndexOf(item);
        }
    }
}
