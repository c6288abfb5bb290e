using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using HelperLibrary.TreeList;
using Xunit;

namespace HelperLibrary.Tests
{
    public class TreeListTests
    {
        /// <summary>
        /// Runs the editor as the designer does, and takes the dialog's place while it is shown.
        /// </summary>
        private class EditorHost : IWindowsFormsEditorService, IServiceProvider, ITypeDescriptorContext
        {
            public HelperLibrary.TreeList.TreeListView View;
            public Action<Form> WhileShown;

            public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
            /// <summary>
            /// No form is ever shown: the test's steps run in place of the modal dialog, and OK is
            /// returned. WhileShown must be set before EditValue runs, or this call fails on a null
            /// delegate.
            /// </summary>
            public DialogResult ShowDialog(Form dialog) { this.WhileShown(dialog); return DialogResult.OK; }
            public void CloseDropDown() { }
            public void DropDownControl(Control control) { }
            public IContainer Container { get { return null; } }
            public object Instance { get { return this.View; } }
            /// <summary>
            /// The context reports the view's Nodes property, and Instance reports the view, as a
            /// designer would for that property.
            /// </summary>
            public PropertyDescriptor PropertyDescriptor { get { return TypeDescriptor.GetProperties(this.View)["Nodes"]; } }
            public void OnComponentChanged() { }
            public bool OnComponentChanging() { return true; }
        }

        private class TestNodeEditor : NodeCollectionEditor
        {
            public TestNodeEditor() : base(typeof(NodeCollection)) { }
            /// <summary>
            /// CreateInstance, CreateCollectionItemType and GetDisplayText are protected editor
            /// members, so they are exposed here for the test to call.
            /// </summary>
            public object NewItem() { return this.CreateInstance(this.CreateCollectionItemType()); }
            public string Text(object node) { return this.GetDisplayText(node); }
        }

        [Fact]
        public void NodeEditor_CreatesNodeNamedByCount_AndShowsItsFirstCaption()
        {
            HelperLibrary.TreeList.TreeListView view = new HelperLibrary.TreeList.TreeListView();
            view.Nodes.Add(new Node("a"));
            view.Nodes.Add(new Node("b"));
            TestNodeEditor editor = new TestNodeEditor();
            object created = null;
            string text = null;
            EditorHost host = new EditorHost { View = view };
            // The lambda runs inside EditValue, so the new item is made while the editor holds the
            // view's collection, as it would be when a user clicks Add.
            host.WhileShown = dialog => { created = editor.NewItem(); text = editor.Text(created); };

            editor.EditValue(host, host, view.Nodes);

            Assert.IsType<Node>(created);
            // The view already holds two nodes, so the new node takes the count 2 in its name and
            // shows it as its first caption.
            Assert.Equal("Node_2", text);
        }

        [Fact]
        public void Converters_GiveTextAndAConstructorCallThatRebuildsTheItem()
        {
            TreeListColumn column = new TreeListColumn("name_field", "Name");
            TypeConverter columnConverter = TypeDescriptor.GetConverter(column);
            // The text puts the caption first and the field name second.
            Assert.Equal("Name, name_field", columnConverter.ConvertToString(column));
            Assert.True(columnConverter.CanConvertTo(typeof(InstanceDescriptor)));
            InstanceDescriptor columnCall = (InstanceDescriptor)columnConverter.ConvertTo(column, typeof(InstanceDescriptor));
            TreeListColumn rebuilt = (TreeListColumn)columnCall.Invoke();
            Assert.Equal("Name", rebuilt.Caption);
            Assert.Equal("name_field", rebuilt.Fieldname);

            Node node = new Node("Root");
            TypeConverter nodeConverter = TypeDescriptor.GetConverter(node);
            Assert.Equal("Root", nodeConverter.ConvertToString(node));
            Assert.True(nodeConverter.CanConvertTo(typeof(InstanceDescriptor)));
            InstanceDescriptor nodeCall = (InstanceDescriptor)nodeConverter.ConvertTo(node, typeof(InstanceDescriptor));
            // The indexer gives a node's cells; cell 0 carries the caption passed to the
            // constructor.
            Assert.Equal("Root", ((Node)nodeCall.Invoke())[0].Caption);

            HelperLibrary.TreeList.TreeListView view = new HelperLibrary.TreeList.TreeListView();
            // Both collections show a fixed label rather than their contents.
            Assert.Equal("(Columns Collection)", TypeDescriptor.GetConverter(view.Columns).ConvertToString(view.Columns));
            Assert.Equal("(Nodes Collection)", TypeDescriptor.GetConverter(view.Nodes).ConvertToString(view.Nodes));
        }

        [Fact]
        public void View_PaintsColumnCaptionsAndNodeCells()
        {
            HelperLibrary.TreeList.TreeListView view = new HelperLibrary.TreeList.TreeListView { BackColor = Color.White };
            view.Columns.Add(new TreeListColumn("name", "Name"));
            view.Columns.Add(new TreeListColumn("size", "Size"));
            Node node = new Node("First");
            node[1].Caption = "12";
            view.Nodes.Add(node);
            view.Nodes.Add(new Node("Second"));
            using (Form form = Ui.Show(view, 300, 200))
            using (Bitmap bmp = Ui.Draw(view))
            {
                // Each header and node row is taken as the font height plus 4 pixels high. The
                // left 100 pixels hold the Name column and the next 100 hold the Size column.
                int row = view.Font.Height + 4;
                // Against the white background, where R+G+B is 765, any pixel summing under 300
                // counts as drawn text.
                Func<Color, bool> text = c => c.R + c.G + c.B < 300;
                Assert.True(Ui.Any(bmp, new Rectangle(100, 0, 100, row), text));
                Assert.True(Ui.Any(bmp, new Rectangle(0, row, 100, row), text));
                Assert.True(Ui.Any(bmp, new Rectangle(100, row, 100, row), text));
                Assert.True(Ui.Any(bmp, new Rectangle(0, 2 * row, 100, row), text));
                // The second node has no Size caption, so that cell stays blank.
                Assert.False(Ui.Any(bmp, new Rectangle(100, 2 * row, 100, row), text));
                // Only two nodes exist, so the row below them is empty across both columns.
                Assert.False(Ui.Any(bmp, new Rectangle(0, 3 * row, 200, row), text));
            }
        }

        [Fact]
        public void ListViewTree_GivesTypedSelectedItems()
        {
            // The name is qualified because both imported namespaces declare a TreeListView.
            System.Windows.Forms.TreeListView list = new System.Windows.Forms.TreeListView();
            TreeListViewItem first = new TreeListViewItem("first"), second = new TreeListViewItem("second");
            list.Items.Add(first);
            list.Items.Add(second);
            using (Form form = Ui.Show(list))
            {
                second.Selected = true;
                SelectedTreeListViewItemCollection selected = list.SelectedItems;
                Assert.Equal(1, selected.Count);
                Assert.Same(second, selected[0]);
                Assert.True(selected.Contains(second));
                Assert.False(selected.Contains(first));
                // An item that is not selected has index -1 in the selected collection.
                Assert.Equal(-1, selected.IndexOf(first));
            }
        }
    }
}
