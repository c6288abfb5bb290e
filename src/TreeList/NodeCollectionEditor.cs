/*
 * Customizes the designer's collection dialog for tree-list nodes. New items are Node objects
 * named from the current node count, and each item is listed by the Caption of node[0]. When
 * EditValue is called while the dialog is showing, the owning TreeListView is repainted after the
 * edit.
 */
using System;
using System.ComponentModel.Design;

namespace HelperLibrary.TreeList
{
    public class NodeCollectionEditor : CollectionEditor
    {
        /// <summary>
        /// Used to obtain a CollectionForm for a collection.
        /// </summary>
        private CollectionForm m_collectionForm;
        public NodeCollectionEditor(Type type) : base(type) {}

        protected override CollectionForm CreateCollectionForm()
        {            
            // Sets the CollectionForm
            m_collectionForm = base.CreateCollectionForm();            
            return m_collectionForm;
        }
        
        /// <summary>
        /// Customize the display of the Collection Editor dialog
        /// </summary>        
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            //Checks if CollectionFormIsNull and isVisible.
            if (m_collectionForm != null && m_collectionForm.Visible == true)
            {
                // The view is invalidated only after base.EditValue returns, so the repaint shows
                // the edited nodes.
                object result = base.EditValue(context, provider, value);
                TreeListView view = Context.Instance as TreeListView;
                if (view != null)
                    view.Invalidate();
                return result;
            }
            else
            {                
                return base.EditValue(context, provider, value);
            }            
        }

        /// <summary>
        /// Only one item can be selected in the dialog's list at a time.
        /// </summary>
        protected override bool CanSelectMultipleInstances() { return false; }

        protected override Type CreateCollectionItemType()
        {
            return base.CreateCollectionItemType();
        }

        protected override object CreateInstance(Type itemType)
        {
            // Context.Instance must be a TreeListView. The name uses its Nodes.Count at this
            // moment, so with 3 nodes the new one is "Node_3".
            TreeListView view = Context.Instance as TreeListView;
            string name = "Node_" + (view.Nodes.Count).ToString();
            return new Node(name);
        }

        protected override string GetDisplayText(object value)
        {
            //Gets the Node
            Node node = (Node)value;
            //Checks if the text is not null.
            if (node[0].Caption != null)
                return Convert.ToString(node[0].Caption);
            else
                return string.Empty;
        }
    }
}
