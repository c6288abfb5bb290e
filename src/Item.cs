using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

namespace HelperLibrary
{
    /// <summary>
    /// Suatu item yang dapat dimasukkan ke dalam kontrol, baik ListBox, ComboBox, DataGridView, dan sebagainya.
    /// Item dapat berisikan objek apa saja dan memiliki tag tambahan. Item secara default menggunakan IComparer untuk
    /// membandingkan nilai bagian dari objek. Jika Tag diisi, maka Item menggunakan IComparer untuk membandingkan Tag.
    /// </summary>
    /// <typeparam name="TValue">Tipe yang menjadi bagian dari Item, di Tampilkan sebagai:
    /// <para>Normal Object</para>
    /// <para>Normal String, di ListBox DISABLED </para>
    /// <para>Check Box String, di ListBox ENABLED </para>
    /// <para>Normal Image</para>
    /// <para>Image yang dirotasi</para>
    /// <para>Dsb ...</para>
    /// </typeparam>
    /// <typeparam name="TTag"></typeparam>
    [System.ComponentModel.Browsable(true), Serializable]
    public class Item<TValue, TTag> : IComparer, IComparable, IFormattable, IConvertible, IComparable<Item<TValue, TTag>>, IEquatable<Item<TValue, TTag>>
    {
        /// <summary>
        /// Bagian yang menjadi nilai utama
        /// </summary>
        public TValue Value;
        /// <summary>
        /// Bagian yang menjadi informasi tambahan
        /// </summary>
        public TTag Tag;
        /// <summary>
        /// Warna teks background
        /// </summary>
        public Color BackColor = SystemColors.Window;
        /// <summary>
        /// Warna teks di dalam kontrol
        /// </summary>
        public Color ForeColor = SystemColors.WindowText;

        /// <summary>
        /// TextFont may be null; the item then carries no font of its own.
        /// </summary>
        public Font TextFont = null;
        /// <summary>
        /// Buat object Item
        /// </summary>
        public Item()
        {
        }
        /// <summary>
        /// Buat object Item yang berisikan value dari tipe TValue
        /// </summary>
        /// <param name="Value"></param>
        public Item(TValue Value)
        {
            this.Value = Value;
        }

        /// <summary>
        /// Buat object Item yang berisikan value dari tipe TValue dan tag dengan tipe TTag
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="Tag"></param>
        public Item(TValue Value, TTag Tag)
        {
            this.Value = Value;
            this.Tag = Tag;
        }

        public Item(TValue Value, TTag Tag, Color BackColor)
        {
            this.Value = Value;
            this.Tag = Tag;
            this.BackColor = BackColor;
        }

        public Item(TValue Value, TTag Tag, Color BackColor, Color ForeColor)
        {
            this.Value = Value;
            this.Tag = Tag;
            this.BackColor = BackColor;
            this.ForeColor = ForeColor;
        }

        public Item(TValue Value, TTag Tag, Color BackColor, Color ForeColor, Font TextFont)
        {
            this.Value = Value;
            this.Tag = Tag;
            this.BackColor = BackColor;
            this.ForeColor = ForeColor;
            this.TextFont = TextFont;
        }
        /// <summary>
        /// Konversi string ke TValue
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null Value displays as an empty string rather than throwing.
            if (Value != null)
                return Value.ToString();
            return string.Empty;
        }
        /// <summary>
        /// Ambil Hash Code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashing uses reference identity, in line with Equals, which also falls back to
            // object equality.
            return base.GetHashCode();
        }

        #region IComparer Members
        /// <summary>
        /// Bandingkan x dan y, 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(object x, object y)
        {
            // Null sorts before everything, and two nulls are equal.
            if (x == null)
            {
                if (y == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (y == null)
                    return 1;
            }
            // DBNull sorts after null but before any Item.
            if (x is DBNull)
            {
                if (y is DBNull)
                    return 0;
                else
                    return -1;
            }
            else if (y is DBNull)
            {
                return 1;
            }
            if (x is HelperLibrary.Item<TValue, TTag> &&
                y is HelperLibrary.Item<TValue, TTag>)
            {
                // Tags are compared when both items have one; a Tag type that does not implement
                // IComparable makes the cast throw. Equal Tags, such as the default of a value-type
                // Tag left unset, leave the order to the Values.
                if (((HelperLibrary.Item<TValue, TTag>)x).Tag != null && ((HelperLibrary.Item<TValue, TTag>)y).Tag != null &&
                    ((IComparable)((HelperLibrary.Item<TValue, TTag>)x).Tag).CompareTo(((HelperLibrary.Item<TValue, TTag>)y).Tag) != 0)
                {
                    return ((IComparable)((HelperLibrary.Item<TValue, TTag>)x).Tag).CompareTo(((HelperLibrary.Item<TValue, TTag>)y).Tag);
                }
                else if (((HelperLibrary.Item<TValue, TTag>)x).Value != null && ((HelperLibrary.Item<TValue, TTag>)y).Value != null)
                {
                    return ((IComparable)((HelperLibrary.Item<TValue, TTag>)x).Value).CompareTo(((HelperLibrary.Item<TValue, TTag>)y).Value);
                }
                // A null Value sorts first, and two null Values are equal.
                return (((HelperLibrary.Item<TValue, TTag>)x).Value == null ? 0 : 1) - (((HelperLibrary.Item<TValue, TTag>)y).Value == null ? 0 : 1);
            }
            // Reached for any non-Item operand.
            throw new System.Exception("Invalid Comparing object of type '" + x.GetType().FullName + "' with object with type '" + y.GetType().FullName);
        }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // This item is passed as x, so the nullness and DBNull rules apply with this on the
            // left.
            return this.Compare(this, obj);
        }

        #endregion

        #region IConvertible Members

        public TypeCode GetTypeCode()
        {
            // Every IConvertible member casts Value, so a null Value or a type without
            // IConvertible throws.
            return ((IConvertible)this.Value).GetTypeCode();
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToBoolean(provider);
        }

        public byte ToByte(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToByte(provider);
        }

        public char ToChar(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToChar(provider);
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToDateTime(provider);
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToDecimal(provider);
        }

        public double ToDouble(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToDouble(provider);
        }

        public short ToInt16(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToInt16(provider);
        }

        public int ToInt32(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToInt32(provider);
        }

        public long ToInt64(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToInt64(provider);
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToSByte(provider);
        }

        public float ToSingle(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToSingle(provider);
        }

        public string ToString(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToString(provider);
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToType(conversionType, provider);
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToUInt16(provider);
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToUInt32(provider);
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return ((IConvertible)this.Value).ToUInt64(provider);
        }

        #endregion

        #region IFormattable Members

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Null Value gives null here, while ToString() gives an empty string. A Value that is
            // not IFormattable, such as a string, gives its plain text.
            if (this.Value == null)
                return null;
            if (!(this.Value is IFormattable))
                return this.Value.ToString();
            return ((IFormattable)this.Value).ToString(format, formatProvider);
        }

        #endregion

        #region IComparable<Item<TValue,TTag>> Members

        public int CompareTo(Item<TValue, TTag> other)
        {
            return CompareTo((object)other);
        }

        #endregion

        #region IEquatable<Item<TValue,TTag>> Members

        public bool Equals(Item<TValue, TTag> other)
        {
            // Delegates to object.Equals, so two distinct items with equal values are not equal.
            return this.Equals((object)other);
        }

        #endregion

        /// <summary>
        /// Always compares Value and ignores Tag; it accepts only Items of the enclosing generic
        /// type.
        /// </summary>
        public class CompareItemValue : IComparer, IComparer<HelperLibrary.Item>
        {
            #region IComparer Members

            public int Compare(object x, object y)
            {
                if (x == null)
                {
                    if (y == null)
                        return 0;
                    else
                        return -1;
                }
                else
                {
                    if (y == null)
                        return 1;
                }
                if (x is DBNull)
                {
                    if (y is DBNull)
                        return 0;
                    else
                        return -1;
                }
                else if (y is DBNull)
                {
                    return 1;
                }
                if (x is HelperLibrary.Item<TValue, TTag> &&
                    y is HelperLibrary.Item<TValue, TTag>)
                {
                    object tx = ((HelperLibrary.Item<TValue, TTag>)x).Value;
                    object ty = ((HelperLibrary.Item<TValue, TTag>)y).Value;
                    // Null and DBNull Values are ordered here before the IComparable cast,
                    // matching the outer ordering rules.
                    if (tx == null)
                    {
                        if (ty == null)
                            return 0;
                        else
                            return -1;
                    }
                    else
                    {
                        if (ty == null)
                            return 1;
                    }

                    if (tx is DBNull)
                    {
                        if (ty is DBNull)
                            return 0;
                        else
                            return -1;
                    }
                    else if (ty is DBNull)
                    {
                        return 1;
                    }

                    return ((IComparable)tx).CompareTo(ty);

                }
                // Items of a different generic instantiation are rejected as well as non-Item
                // objects.
                throw new System.Exception("Invalid Comparing object of type '" + x.GetType().FullName + "' with object with type '" + y.GetType().FullName);
            }

            #endregion

            #region IComparer<Item> Members

            public int Compare(HelperLibrary.Item x, HelperLibrary.Item y)
            {
                // Plain Items are compared by the comparer of their own instantiation.
                return new HelperLibrary.Item.CompareItemValue().Compare((object)x, (object)y);
            }

            #endregion
        }
    }

    /// <summary>
    /// Suatu item yang dapat dimasukkan ke dalam kontrol, baik ListBox, ComboBox, DataGridView, dan sebagainya.
    /// Item dapat berisikan objek apa saja dan memiliki tag tambahan. Item secara default menggunakan IComparer untuk
    /// membandingkan nilai bagian dari objek. Jika Tag diisi, maka Item menggunakan IComparer untuk membandingkan Tag.
    /// </summary>
    [System.ComponentModel.Browsable(false), Serializable]
    public class Item : Item<object, object>
    {
        /// <summary>
        /// Buat object Item
        /// </summary>
        public Item()
        {
        }
        /// <summary>
        /// Buat object Item yang berisikan value dari tipe TValue
        /// </summary>
        /// <param name="Value"></param>
        public Item(object Value)
        {
            // Each constructor repeats the assignments because the base constructors are not
            // chained.
            this.Value = Value;
        }

        /// <summary>
        /// Buat object Item yang berisikan value dari tipe TValue dan tag dengan tipe TTag
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="Tag"></param>
        public Item(object Value, object Tag)
        {
            this.Value = Value;
            this.Tag = Tag;
        }

        public Item(object Value, object Tag, Color BackColor)
        {
            this.Value = Value;
            this.Tag = Tag;
            this.BackColor = BackColor;
        }

        public Item(object Value, object Tag, Color BackColor, Color ForeColor)
        {
            this.Value = Value;
            this.Tag = Tag;
            this.BackColor = BackColor;
            this.ForeColor = ForeColor;
        }

        public Item(object Value, object Tag, Color BackColor, Color ForeColor, Font TextFont)
        {
            this.Value = Value;
            this.Tag = Tag;
            this.BackColor = BackColor;
            this.ForeColor = ForeColor;
            this.TextFont = TextFont;
        }

    }
}
