/*
 * Extends the grid's combo-box cell so its entries can be Item objects that are looked up by
 * display text, tag or value and drawn in their own colors. The getters find the current entry by
 * comparing each entry's ToString with FormattedValue, and the setters assign Value to the
 * matching entry. Fill builds entries from a DataTable. When any entry is an Item,
 * InitializeEditingControl switches the shared editing ComboBox to owner drawing and
 * DetachEditingControl reverts it, while Paint draws the closed cell's entry through the same
 * drawing method.
 */
using System;
using System.Windows.Forms;

namespace HelperLibrary
{
    public class AdvDataGridViewComboBoxCell : DataGridViewComboBoxCell
    {
        /// <summary>
        /// When left as typeof(Item), ParseFormattedValue hands back the edited value unconverted;
        /// any other type sends parsing through the base cell.
        /// </summary>
        public Type ItemValueType;
        private bool useOwnerDraw;
        /// <summary>
        /// Border color passed to AdvComboBox.AdvDrawItem for each entry; nothing here changes it
        /// from the Window system color.
        /// </summary>
        private System.Drawing.Color borderItemColor = System.Drawing.SystemColors.Window;

        public AdvDataGridViewComboBoxCell()
        {
            ItemValueType = typeof(Item);
        }

        public new object SelectedItem
        {
            get
            {
                // Matches the entry whose display text (ToString) equals the displayed
                // FormattedValue, so it holds whether Value is the Item or its picked text.
                foreach (object item in this.Items)
                    if (item.ToString().Equals(this.FormattedValue))
                        return item;
                return null;
            }
            // Scans every entry and assigns Value for each Item that Equals the given object, so
            // with several matches the last one wins and with none Value is left as it was.
            set
            {
                foreach (object item in this.Items)
                    if ((item is Item) && (((Item)item).Equals(value)))
                        this.Value = item;
            }
        }

        public object SelectedItemTag
        {
            get
            {
                object item = this.SelectedItem;
                // Null when no entry's text matches FormattedValue or when the match is not an
                // Item.
                if ((item is Item) && (item != null))
                    return ((Item)item).Tag;
                return null;
            }
            set
            {
                // Entries whose Tag is null are skipped; as with SelectedItem, the last matching
                // entry wins and no match leaves Value unchanged.
                foreach (object item in this.Items)
                    if ((item is Item) && (((Item)item).Tag != null) && (((Item)item).Tag.Equals(value)))
                        this.Value = item;
            }
        }

        public object SelectedItemValue
        {
            get
            {
                object item = this.SelectedItem;
                if ((item is Item) && (item != null))
                    return ((Item)item).Value;
                return null;
            }
            set
            {
                // Works like the SelectedItemTag setter but compares Item.Value instead of Tag.
                foreach (object item in this.Items)
                    if ((item is Item) && (((Item)item).Value != null) && (((Item)item).Value.Equals(value)))
                        this.Value = item;
            }
        }

        public new int SelectedIndex
        {
            get
            {
                // Starts at -1 because it is incremented before each comparison, giving zero-based
                // positions. Matches the entry whose display text equals the FormattedValue.
                int index = -1;
                foreach (object item in this.Items)
                {
                    index++;
                    if (item.ToString().Equals(this.FormattedValue))
                    {
                        return index;
                    }
                }
                return -1;
            }
            set
            {
                // Any index outside the list clears the cell: with 3 entries, -1 or 3 set Value to
                // null, while 2 picks the last entry.
                if ((value < 0) || (value >= this.Items.Count))
                    this.Value = null;
                else
                    this.Value = this.Items[value];
            }
        }

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, System.ComponentModel.TypeConverter formattedValueTypeConverter, System.ComponentModel.TypeConverter valueTypeConverter)
        {
            // The setters store the Item entry itself as Value, so the formatted value is returned
            // as is instead of being converted by the base cell.
            if (this.ItemValueType == typeof(Item))
                return formattedValue;
            return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
        }

        /// <summary>
        /// The base paints the normal cell first; an Item entry is then drawn over it by the same
        /// routine the open list uses.
        /// </summary>
        protected override void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipBounds, System.Drawing.Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            // The entry is found from the formattedValue the grid passes for rowIndex, as the
            // SelectedIndex getter finds it, since a cell of a shared row has no value of its own.
            int index = -1;
            for (int i = 0; i < this.Items.Count && index < 0; i++)
                if (this.Items[i].ToString().Equals(formattedValue))
                    index = i;
            //adjust inner bounding rectangle for your own padding
            Item item = (index < 0 ? null : this.Items[index] as Item);
            if (item != null)
            {
                // Insets 2 pixels on the left and top and shrinks the width by 22 and the height
                // by 6; a 100 by 22 cell at (0,0) gives a 78 by 16 area at (2,2), leaving 20
                // pixels on the right uncovered.
                System.Drawing.Rectangle innerBounds = new System.Drawing.Rectangle(cellBounds.X + 2, cellBounds.Y + 2, cellBounds.Width - 22, cellBounds.Height - 6);
                // No sender is passed; editingControl_DrawItem only reads the event args and takes
                // the entry from Items by the index found above.
                this.editingControl_DrawItem(null, new DrawItemEventArgs(graphics, cellStyle.Font, innerBounds, index, DrawItemState.Default));
            }

        }

        /// <summary>
        /// Appends one Item per row to the current Items in data.Rows order, without clearing them.
        /// ColumnName supplies the text, ColumnValue the Tag, and the color columns hold hex
        /// strings parsed by ExtendedGraphics.GetColorFromHex; a null name for the value or color
        /// columns skips that part.
        /// </summary>
        public void Fill(System.Data.DataTable data, string ColumnName, string ColumnValue, string ColumnBackColor, string ColumnForeColor)
        {
            if (data == null)
                return;
            try
            {
                System.Data.DataColumn columnName = (ColumnName == null) ? (null) : (data.Columns[ColumnName]);
                System.Data.DataColumn columnValue = (ColumnValue == null) ? (null) : (data.Columns[ColumnValue]);
                System.Data.DataColumn columnForeColor = (ColumnForeColor == null) ? (null) : (data.Columns[ColumnForeColor]);
                System.Data.DataColumn columnBackColor = (ColumnBackColor == null) ? (null) : (data.Columns[ColumnBackColor]);
                Item item;
                foreach (System.Data.DataRow dr in data.Rows)
                {
                    item = new Item(dr[columnName]);
                    if (columnValue != null)
                        item.Tag = dr[columnValue];

                    if (columnBackColor != null)
                        item.BackColor = ExtendedGraphics.GetColorFromHex(dr[columnBackColor].ToString());

                    if (columnForeColor != null)
                        item.ForeColor = ExtendedGraphics.GetColorFromHex(dr[columnForeColor].ToString());

                    this.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading rows or parsing colors is rethrown with the original
                // kept as InnerException; rows added before the failure stay in Items.
                throw new Exception("Invalid Input Parameters.", ex);
            }
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // The grid's editing ComboBox is shared by cells, so its draw mode is set for this
            // cell here and undone in DetachEditingControl.
            ComboBox cb = (base.DataGridView.EditingControl as ComboBox);
            if (cb != null)
            {
                // Reset on each edit so that an earlier edit's setting doesn't decide whether the
                // handler is removed later.
                this.useOwnerDraw = false;
                foreach (object o in this.Items)
                {
                    if (o is Item)
                    {
                        this.useOwnerDraw = true;
                        break;
                    }
                }

                // Owner drawing is turned on when at least one entry is an Item; lists of plain
                // objects keep normal drawing.
                if (this.useOwnerDraw)
                {
                    cb.DrawMode = DrawMode.OwnerDrawFixed;
                    cb.DrawItem += new DrawItemEventHandler(this.editingControl_DrawItem);
                }
            }
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        }

        public override void DetachEditingControl()
        {
            ComboBox cb = (base.DataGridView.EditingControl as ComboBox);
            if ((cb != null) && (this.useOwnerDraw))
            {
                // Only unhooked when it was hooked, tracked by useOwnerDraw from
                // InitializeEditingControl. The shared control is drawn plainly again for the
                // next cell it edits.
                cb.DrawItem -= new DrawItemEventHandler(this.editingControl_DrawItem);
                cb.DrawMode = DrawMode.Normal;
            }
            base.DetachEditingControl();
        }

        /// <summary>
        /// Shared by the editing list and Paint; index -1 (no entry) draws nothing. Colors come
        /// from the cell's own Style, not from the event args.
        /// </summary>
        private void editingControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0) return;
            AdvComboBox.AdvDrawItem(this.Items[e.Index], this.Style.BackColor , this.Style.ForeColor , this.borderItemColor , e);
        }
    }
}
