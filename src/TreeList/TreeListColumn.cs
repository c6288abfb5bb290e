using System.ComponentModel;

namespace HelperLibrary.TreeList
{
    /// <summary>
    /// A column of a TreeListView: its caption, the field it shows and its width.
    /// </summary>
    [TypeConverter(typeof(ColumnConverter))]
    public class TreeListColumn
    {
        public TreeListColumn(string fieldname, string caption)
        {
            this.Fieldname = fieldname;
            this.Caption = caption;
            this.Width = 100;
        }

        public string Caption { get; set; }

        public string Fieldname { get; set; }

        public int Width { get; set; }
    }
}
