/*
 * Design-time type converters that control how tree-list columns, nodes and their collections
 * appear in a property grid and how the designer writes them as code. The column and node
 * converters produce display text, and an InstanceDescriptor that names a public constructor and
 * its arguments, which designer serialization uses to recreate the object. The two collection
 * converters only replace the display text with a fixed label. Every other conversion falls
 * through to ExpandableObjectConverter, which also keeps the objects expandable in the grid.
 */
using System;
using System.ComponentModel;

namespace HelperLibrary.TreeList
{
    public class ColumnConverter :  ExpandableObjectConverter
    {
        /// <summary>
        /// Conversion to string is not listed here but is still accepted by the base TypeConverter,
        /// and ConvertTo below handles it.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context,
            Type destType)
        {
            if (destType == typeof(
                System.ComponentModel.Design.Serialization.InstanceDescriptor) ||
                destType == typeof(TreeListColumn))
            {
                return true;
            }
            return base.CanConvertTo(context, destType);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
            System.Globalization.CultureInfo info, object value, Type destType)
        {
            if (destType == typeof(string))
            {
                // The cast assumes value is a TreeListColumn. The text is Caption, then Fieldname;
                // for example, Caption Price and Fieldname price give "Price, price".
                TreeListColumn c = (TreeListColumn)value;
                return string.Format("{0}, {1}", c.Caption , c.Fieldname );
            }
            if (destType == typeof(
                System.ComponentModel.Design.Serialization.InstanceDescriptor)
                && value is TreeListColumn)
            {
                TreeListColumn tl = (TreeListColumn)value;
                // Looks up the (string, string) constructor and passes Fieldname first, then
                // Caption, the reverse of the display text. isComplete false lets the serializer
                // also write the column's remaining properties.
                System.Reflection.ConstructorInfo c =
                typeof(TreeListColumn).GetConstructor(
                new Type[] { typeof(string), typeof(string) });
                return new System.ComponentModel.Design.Serialization.InstanceDescriptor
                    (c, new object[] { tl.Fieldname, tl.Caption } , false);
            }
            return base.ConvertTo(context, info, value, destType);
        }
    }


    public class NodeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context,
            Type destType)
        {
            if (destType == typeof(string) || destType == typeof(Node) ||
                destType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
            {
                return true;
            }
            return base.CanConvertTo(context, destType);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
            System.Globalization.CultureInfo info, object value, Type destType)
        {
            if (destType == typeof(string))
            {
                Node node = value as Node;
                if (node != null)
                {
                    // The text is the Caption of node[0]; a null result becomes an empty string.
                    string result = Convert.ToString(node[0].Caption);
                    if (result == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return result;
                    }
                }
                else
                {
                    // Values that are not a Node, including null, get the base conversion.
                    return base.ConvertTo(context, info, value, destType);
                }
            }
            if (destType == typeof(System.ComponentModel.Design.Serialization.
                InstanceDescriptor)
                && value is Node)
            {
                Node tl = (Node)value;
                // Recreated through the single-string constructor from node[0].Caption only;
                // isComplete false leaves the remaining properties to the serializer.
                System.Reflection.ConstructorInfo c = typeof(Node).GetConstructor(
                    new Type[] { typeof(string) });
                return new System.ComponentModel.Design.Serialization.InstanceDescriptor
                    (c, new object[] { tl[0].Caption }, false);
            }
            return base.ConvertTo(context, info, value, destType);
        }
    }

    public class ColumnsTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, 
            Type destinationType)
        {
            // The collection type is reported as convertible, but ConvertTo handles only string
            // itself and passes everything else to the base.
            if (destinationType == typeof(TreeListColumnCollection) ||
                destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, 
            System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // A fixed label stands in for the contents, whatever the collection holds.
                return "(Columns Collection)";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class NodesTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, 
            Type destinationType)
        {
            if (destinationType == typeof(NodeCollection) || 
                destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, 
            System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // The same fixed-label approach as ColumnsTypeConverter, for the node collection.
                return "(Nodes Collection)";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
