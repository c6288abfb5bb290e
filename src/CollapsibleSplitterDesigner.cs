#region "Using"

using System.ComponentModel;
using System.Windows.Forms.Design;

#endregion

namespace HelperLibrary
{
    /// <summary>
    ///     Provides design-time behavior for a Windows Form.
    /// </summary>
    public class CollapsibleSplitterDesigner : ControlDesigner
    {
        #region "Methods"

        /// <summary>
        ///     Allows a designer to change or remove items from the set of properties that it exposes through a
        ///     <see cref="T:System.ComponentModel.PropertyDescriptor" />
        /// </summary>
        /// <param name="properties">
        ///     An <see cref="T:System.Collections.IDictionary" /> whose key/value pairs represents the
        ///     properties that will be exposed
        /// </param>
        protected override void PreFilterProperties(System.Collections.IDictionary properties)
        {
            base.PreFilterProperties(properties);
            // Hides these three from the designer's property grid only; code can still set them.
            // Removing a key that is not present leaves the dictionary unchanged.
            properties.Remove("IsCollapsed");
            properties.Remove("BorderStyle");
            properties.Remove("Size");
        }

        #endregion
    }
}
