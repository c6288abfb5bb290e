using System.Collections.ObjectModel;
using System.ComponentModel;

namespace HelperLibrary.TreeList
{
    /// <summary>
    /// The columns of a TreeListView.
    /// </summary>
    [TypeConverter(typeof(ColumnsTypeConverter))]
    public class TreeListColumnCollection : Collection<TreeListColumn>
    {
    }
}
