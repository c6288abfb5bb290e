using System.Windows.Forms;

namespace HelperLibrary
{
    /// <summary>
    /// Gives the id that identifies a grid row.
    /// </summary>
    public interface IDataGridViewRowId<T>
    {
        T GetRowId(DataGridViewRow dgvRow);
    }
}
