using System;
using System.Collections.Generic;

namespace HelperLibrary
{
    /// <summary>
    /// Key/value pair of MapArrayList. Items compare by Key alone, so a MapItem built without a
    /// value finds the item of the same key. A null key sorts first.
    /// </summary>
    public class MapItem<TKey, TValue> : IComparable, IComparable<MapItem<TKey, TValue>>
    {
        public TKey Key;
        public TValue Value;

        public MapItem(TKey key)
        {
            this.Key = key;
        }

        public MapItem(TKey key, TValue value)
            : this(key)
        {
            this.Value = value;
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as MapItem<TKey, TValue>);
        }

        public int CompareTo(MapItem<TKey, TValue> other)
        {
            if (other == null)
            {
                return 1;
            }

            return System.Collections.Comparer.Default.Compare(this.Key, other.Key);
        }

        #endregion
    }
}
