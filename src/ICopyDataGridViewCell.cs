using System.Windows.Forms;

namespace HelperLibrary
{
    /// <summary>
    /// Copies the state of one grid cell to another; AdvDataGridView uses it to give each row its
    /// cells back after an unbound sort.
    /// </summary>
    public interface ICopyDataGridViewCell
    {
        void Copy(DataGridViewCell from, DataGridViewCell to);
    }
}
