namespace System.Windows.Forms
{
    /// <summary>
    /// An item of a TreeListView.
    /// </summary>
    public class TreeListViewItem : ListViewItem
    {
        public TreeListViewItem(string text)
            : base(text)
        {
        }
    }
}
