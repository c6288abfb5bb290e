/*
 * Provides a single-value holder, a list of key/value pairs searched by key, and an owner-drawn
 * combo box whose entries carry their own colours. MapArrayList wraps each key in a MapItem and
 * hands it to the base list's search, add and sorted-insert methods, so key lookups depend on how
 * the base list compares MapItem instances. AdvComboBox paints every entry through the static
 * AdvDrawItem and copies the selected Item's colours onto the box itself when the selection
 * changes or the list opens. Fill builds Item entries from a DataTable, and two properties read or
 * set the selection by an Item's Value or Tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace HelperLibrary
{
    /// <summary>
    /// Holds one value of any type; Data is a public field, so callers can replace it at any time.
    /// </summary>
    public class Object<T>
    {
        public T Data;
        public Object()
        {
        }
        public Object(T data)
        {
            Data = data;
        }
    }

    public class MapArrayList<TKey, TValue> : ArrayList<MapItem<TKey, TValue>>
    {
        public MapArrayList()
            : base()
        {
        }
        public MapArrayList(ICollection c)
            : base(c)
        {
        }
        public MapArrayList(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Builds a MapItem from the key alone, with no value, and returns whatever index the base
        /// search reports for that probe.
        /// </summary>
        public virtual int Search(TKey key)
        {
            return base.Search(new MapItem<TKey, TValue>(key));
        }
        /// <summary>
        /// The list must already be sorted in the order the base comparison uses, or the result is
        /// meaningless.
        /// </summary>
        public virtual int BinarySearch(TKey key)
        {
            return base.BinarySearch(new MapItem<TKey, TValue>(key));
        }
        public virtual int BinarySearch(TKey key, IComparer comparer)
        {
            return base.BinarySearch(new MapItem<TKey, TValue>(key), comparer);
        }
        public virtual ArrayList<int> BinarySearchAll(TKey key)
        {
            return base.BinarySearchAll(new MapItem<TKey, TValue>(key));
        }
        public virtual ArrayList<int> BinarySearchAll(TKey key, IComparer comparer)
        {
            return base.BinarySearchAll(new MapItem<TKey, TValue>(key), comparer);
        }
        /// <summary>
        /// There is no MapItem overload in this class, so this call resolves to the base BinaryAdd,
        /// which receives the wrapped pair.
        /// </summary>
        public virtual int BinaryAdd(TKey key, TValue value)
        {
            return BinaryAdd(new MapItem<TKey, TValue>(key, value));
        }
        public virtual int BinaryAdd(TKey key, TValue value, IComparer<MapItem<TKey, TValue>> comparer)
        {
            return base.BinaryAdd(new MapItem<TKey, TValue>(key, value), comparer);
        }
        /// <summary>
        /// This call resolves to the base Add with the wrapped pair.
        /// </summary>
        public virtual int Add(TKey key, TValue value)
        {
            return Add(new MapItem<TKey, TValue>(key, value));
        }

        /// <summary>
        /// Assumes a sorted list; on an unsorted list the binary search can miss a key that is
        /// present.
        /// </summary>
        public virtual bool Remove(TKey key)
        {
            return Remove(key, true);
        }
        /// <summary>
        /// Only the first index found is removed, so any duplicate keys stay in the list.
        /// </summary>
        public virtual bool Remove(TKey key, bool isListSorted)
        {
            int index = -1;
            if (isListSorted)
            {
                index = BinarySearch(key);
            }
            else
            {
                index = base.Search(new MapItem<TKey, TValue>(key));
            }

            // Any negative index counts as not found; the list is left unchanged.
            if (index < 0)
                return false;

            RemoveAt(index);
            return true;
        }
    }

    public class AdvComboBox : ComboBox
    {
        Color borderItemColor;
        public AdvComboBox()
            : base()
        {
            // OwnerDrawFixed makes the box raise DrawItem for each entry at a fixed height, so
            // OnDrawItem does all the painting.
            DrawMode = DrawMode.OwnerDrawFixed;
            DrawItem += new DrawItemEventHandler(OnDrawItem);
            // The box takes the colours of the selected Item.
            SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            DropDown += new EventHandler(OnDropDown);
            // Set through the property, so Invalidate runs as well.
            BorderItemColor = SystemColors.Window;
        }

        public Color BorderItemColor
        {
            get
            {
                return borderItemColor;
            }
            set
            {
                borderItemColor = value;
                // Repaints so the new border colour shows at once.
                Invalidate();
            }
        }

        void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            // A negative index arrives when nothing is selected, so there is no entry to draw.
            if (e.Index < 0)
                return;

            // The box's current colours become the fallbacks, and OnSelectedIndexChanged may
            // already have set them to the selected Item's colours.
            AdvDrawItem(Items[e.Index], BackColor, ForeColor, BorderItemColor, e);
        }

        /// <summary>
        /// Static, so other owner-drawn controls can reuse it; entries that are not Item, or have
        /// empty bounds, get no painting at all.
        /// </summary>
        public static void AdvDrawItem(object obItem, Color backColor, Color foreColor, Color borderItemColor, DrawItemEventArgs e)
        {
            if (e.Index == -1 || !(obItem is Item) || e.Bounds.Width <= 0 || e.Bounds.Height <= 0)
                return;
            Item item = (Item)obItem;

            Graphics g = e.Graphics;
            Color backColori, foreColori;
            // Highlight colours apply only when the state equals one of these four exact
            // combinations; for example, Selected with Focus but without NoAccelerator falls
            // through to the item's own colours.
            if (e.State == (DrawItemState.NoAccelerator | DrawItemState.NoFocusRect | DrawItemState.Selected)
                || e.State == (DrawItemState.Focus | DrawItemState.NoAccelerator | DrawItemState.NoFocusRect | DrawItemState.Selected)
                || e.State == (DrawItemState.NoAccelerator | DrawItemState.Selected)
                || e.State == (DrawItemState.Focus | DrawItemState.NoAccelerator | DrawItemState.Selected))
            {
                backColori = SystemColors.Highlight;
                foreColori = SystemColors.HighlightText;
            }
            else
            {
                // Color.Empty means the Item set no colour of its own, so the colour passed in is
                // used.
                backColori = item.BackColor == Color.Empty ? backColor : item.BackColor;
                foreColori = item.ForeColor == Color.Empty ? foreColor : item.ForeColor;
            }

            // Vertical mode runs the gradient from the colour returned by
            // ExtendedGraphics.LighterColor at the top down to backColori at the bottom.
            using (Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(e.Bounds, ExtendedGraphics.LighterColor(backColori, 96), backColori, System.Drawing.Drawing2D.LinearGradientMode.Vertical))
            {
                g.FillRectangle(brush, e.Bounds);
                using (Pen pen = new Pen(borderItemColor))
                {
                    g.DrawRectangle(pen, e.Bounds);
                }

                using (Brush bt = new SolidBrush(foreColori))
                {
                    // Uses the Item's TextFont when it has one, otherwise the event's font, and
                    // lays the text out inside the entry's bounds.
                    g.DrawString(item.ToString(), item.TextFont == null ? e.Font : item.TextFont, bt, e.Bounds);
                }
                e.DrawFocusRectangle();
            }
        }

        /// <summary>
        /// When the new Item has no colour of its own, the fallback is the box's current colour, so
        /// the previous selection's colours stay.
        /// </summary>
        void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedItem != null && SelectedItem is Item)
            {
                Color back, fore;
                Item item = (Item)SelectedItem;
                back = item.BackColor == Color.Empty ? BackColor : item.BackColor;
                fore = item.ForeColor == Color.Empty ? ForeColor : item.ForeColor;
                BackColor = back;
                ForeColor = fore;
            }
        }
        /// <summary>
        /// Reapplies the selected Item's colours when the list opens, by the same rules as a
        /// selection change.
        /// </summary>
        void OnDropDown(object sender, EventArgs e)
        {
            if (SelectedItem != null && SelectedItem is Item)
            {
                Color back, fore;
                Item item = (Item)SelectedItem;
                back = item.BackColor == Color.Empty ? BackColor : item.BackColor;
                fore = item.ForeColor == Color.Empty ? ForeColor : item.ForeColor;
                BackColor = back;
                ForeColor = fore;
            }
        }
        /// <summary>
        /// Appends one Item per row and keeps existing entries; a null column name leaves that
        /// property unset on every Item, the name column fills Value and the value column fills
        /// Tag.
        /// </summary>
        public void Fill(System.Data.DataTable data, string ColumnName, string ColumnValue, string ColumnBackColor, string ColumnForeColor)
        {
            if (data == null)
                return;

            try
            {
                System.Data.DataColumn name = ColumnName == null ? null : data.Columns[ColumnName];
                System.Data.DataColumn value = ColumnValue == null ? null : data.Columns[ColumnValue];
                System.Data.DataColumn back = ColumnBackColor == null ? null : data.Columns[ColumnBackColor];
                System.Data.DataColumn fore = ColumnForeColor == null ? null : data.Columns[ColumnForeColor];
                // Drawing is suspended while rows are added; the catch block also calls EndUpdate
                // so the box does not stay frozen after a failure.
                BeginUpdate();
                foreach (System.Data.DataRow row in data.Rows)
                {
                    Item item = new Item();
                    if (name != null)
                    {
                        item.Value = row[name];
                    }
                    if (value != null)
                    {
                        item.Tag = row[value];
                    }
                    if (back != null)
                    {
                        // Colour cells are converted to text and then parsed by
                        // ExtendedGraphics.GetColorFromHex.
                        item.BackColor = ExtendedGraphics.GetColorFromHex(row[back].ToString());
                    }
                    if (fore != null)
                    {
                        item.ForeColor = ExtendedGraphics.GetColorFromHex(row[fore].ToString());
                    }
                    Items.Add(item);
                }

                EndUpdate();
            }
            catch (Exception ex)
            {
                EndUpdate();
                // Any failure is rethrown with the original as its inner exception; Items added
                // before the failing row remain in the box.
                throw new Exception("Invalid Input Parameters.", ex);
            }
        }
        /// <summary>
        /// Returns null with no selection, the Value of a selected Item, or the raw entry when it
        /// is not an Item.
        /// </summary>
        public object SelectedItemName
        {
            get
            {
                Item item = null;
                if (SelectedIndex < 0 || Items.Count == 0)
                    return item;

                item = Items[SelectedIndex] as Item;
                if (item != null)
                    return item.Value;
                return Items[SelectedIndex];
            }
            set
            {
                // A null value clears the selection.
                if (value == null)
                {
                    SelectedIndex = -1;
                    return;
                }

                Item item;
                int index = 0;
                foreach (object itm in Items)
                {
                    item = itm as Item;
                    // The first entry wins if it is an Item whose Value equals the value, or if
                    // the entry itself is the same reference; with no match the selection is
                    // cleared.
                    if ((item != null && value.Equals(item.Value)) || itm == value)
                    {
                        SelectedIndex = index;
                        return;
                    }
                    index++;
                }
                SelectedIndex = -1;
            }
        }
        /// <summary>
        /// Works like SelectedItemName but reads and matches the Item's Tag instead of its Value.
        /// </summary>
        public object SelectedItemTag
        {
            get
            {
                Item item = null;
                if (SelectedIndex < 0 || Items.Count == 0)
                    return item;

                item = Items[SelectedIndex] as Item;
                if (item != null)
                    return item.Tag;
                return Items[SelectedIndex];
            }
            set
            {
                if (value == null)
                {
                    SelectedIndex = -1;
                    return;
                }

                Item item;
                int index = 0;
                foreach (object itm in Items)
                {
                    item = itm as Item;
                    if ((item != null && value.Equals(item.Tag)) || itm == value)
                    {
                        SelectedIndex = index;
                        return;
                    }
                    index++;
                }
                SelectedIndex = -1;
            }
        }
    }
}
