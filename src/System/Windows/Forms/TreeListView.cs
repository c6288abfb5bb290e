namespace System.Windows.Forms
{
    /// <summary>
    /// ListView of TreeListViewItem entries.
    /// </summary>
    public class TreeListView : ListView
    {
        /// <summary>
        /// The selected items, typed as TreeListViewItem.
        /// </summary>
        public new SelectedTreeListViewItemCollection SelectedItems
        {
            get { return new SelectedTreeListViewItemCollection(this); }
        }
    }
}
