namespace HelperLibrary.TreeList
{
    /// <summary>
    /// One cell of a Node, shown under the column of the same index.
    /// </summary>
    public class NodeCell
    {
        public string Caption { get; set; }
    }
}
