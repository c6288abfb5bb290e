using System.Collections.ObjectModel;
using System.ComponentModel;

namespace HelperLibrary.TreeList
{
    /// <summary>
    /// The nodes of a TreeListView.
    /// </summary>
    [TypeConverter(typeof(NodesTypeConverter))]
    public class NodeCollection : Collection<Node>
    {
    }
}
