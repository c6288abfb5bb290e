/*
 * Extends the non-generic ArrayList with a typed surface for T, change events, sorted insertion
 * and search helpers, and queue and stack operations over the same storage. Typed Add, Insert and
 * AddRange (for items that are T) raise ItemInserted and then CountChanged, and typed removals
 * raise ItemRemoved and then CountChanged. Base members reached through an ArrayList reference,
 * such as Add(object), and the indexer setter raise nothing. The BinarySearch, BinaryAdd and
 * RemoveDuplicate helpers assume the list is kept in ascending order by the same comparison they
 * use. The overloads without a comparer cast items to IComparable<T>, so T must implement it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace HelperLibrary {
	/// <summary>
	/// Provides additional functionality and idiom for the <see cref="System.Collections.ArrayList">System.Array</see> object.
	/// </summary>
	public class ArrayList<T> : ArrayList
    {
        #region Event Properties

        /// <summary>
        /// Handler signature shared by ItemInserted and ItemRemoved; the event args carry only the
        /// item, not its index.
        /// </summary>
        public delegate void ArrayListItemChanged(ArrayListEventArgs<T> e);

        public event ArrayListItemChanged ItemInserted;
		public event ArrayListItemChanged ItemRemoved;
        /// <summary>
        /// Raised with the list as sender after each typed insert or removal, once the item event
        /// has already fired.
        /// </summary>
        public event EventHandler CountChanged;

		#endregion

        #region Constructor

		public ArrayList() : base() {}
		/// <summary>
		/// Items copied in here raise no events, since no handler can be attached to the instance
		/// yet.
		/// </summary>
		public ArrayList(ICollection c) : base(c) {}
		public ArrayList(int capacity) : base(capacity) {}

        #endregion

        #region Member Methods

		/// <summary>
		/// Returns the index base.Add assigned, which is the former Count; the events fire after
		/// the item is already stored.
		/// </summary>
		public int Add(T value) {
			int i = base.Add(value);
			OnItemInserted(value, i);
			return i;
		}

        /// <summary>
        /// Raises ItemInserted before CountChanged; an override that skips the base call suppresses
        /// both.
        /// </summary>
        protected virtual void OnItemInserted(T value, int index)
        {
            if (this.ItemInserted != null)
                this.ItemInserted(new ArrayListEventArgs<T>(value));

            this.OnCountChanged();
        }

        protected virtual void OnCountChanged()
        {
            if (this.CountChanged != null)
                this.CountChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Items of type T go through the typed Add and raise events one by one; any other item,
        /// null included, is stored through base.Add with no event.
        /// </summary>
        public override void AddRange(ICollection c)
        {
            IEnumerator e = c.GetEnumerator();
            while (e.MoveNext())
            {
                if (e.Current is T)
                    this.Add((T)e.Current);
                else
                    base.Add(e.Current);
            }
        }

		public bool Contains(T value) {
			return base.Contains(value);
		}

		/// <summary>
		/// An empty list returns -1 at once; otherwise the base's Equals-based search returns the
		/// first match.
		/// </summary>
		public int IndexOf(T value) {
            if (this.Count == 0)
                return -1;
            return base.IndexOf(value);
		}

        /// <summary>
        /// Raises both events directly rather than through OnItemInserted, so an override of that
        /// method does not run for inserts; index may equal Count to append.
        /// </summary>
        public void Insert(int index, T value)
        {
            base.Insert(index, value);
            
            if (this.ItemInserted != null)
                this.ItemInserted(new ArrayListEventArgs<T>(value));
            if (this.CountChanged != null)
                this.CountChanged(this, EventArgs.Empty);
        }

		/// <summary>
		/// Removes only the first Equals match; a value that is absent leaves the list unchanged
		/// and raises nothing.
		/// </summary>
		public void Remove(T value) {
			int i = IndexOf(value);
            if (i >= 0 && (i < this.Count))
                this.RemoveAt(i);
		}

		/// <summary>
		/// The item is read before removal, so the event can carry it; an item that is not a T,
		/// added through AddRange, is carried as default(T). Every removal, including Clear,
		/// Remove, Dequeue and Pop, goes through here.
		/// </summary>
		public override void RemoveAt(int i) {
			T obj = base[i] is T ? (T)base[i] : default(T);
			
			base.RemoveAt(i);
			// The event fires after the item is gone, so handlers already see the reduced Count.
			OnItemRemoved(obj);
		}

        protected virtual void OnItemRemoved(T obj)
        {
            if (this.ItemRemoved != null)
                this.ItemRemoved(new ArrayListEventArgs<T>(obj));

            this.OnCountChanged();
        }

        /// <summary>
        /// Hides the base indexer: the getter casts and throws InvalidCastException for an item
        /// stored by AddRange that is not a T, and the setter replaces in place without raising any
        /// event.
        /// </summary>
        public new T this[int index]
        {
            get { return (T)base[index]; }
            set { base[index] = value; }
        }

		/// <summary>
		/// Fills a T[] in list order and hides the base ToArray that returns object[]; like the
		/// indexer, it throws if any item is not a T.
		/// </summary>
		public T[] ToArray() {
			int i = 0;
			T[] temp = new T[this.Count];
			foreach(T item in this) {
				temp[i] = item;
				i++;
			}
			return temp;
		}

		/// <summary>
		/// Removing from the front one item at a time raises ItemRemoved and CountChanged for each
		/// item; an empty list raises nothing.
		/// </summary>
		public override void Clear() {
			while (this.Count > 0) { this.RemoveAt(0); }
		}

        /// <summary>
        /// These wrap the base search: the list must already be sorted by the same comparison, and
        /// a miss yields a negative number, the bitwise complement of the insertion point.
        /// </summary>
        public int BinarySearch(T value)
        {
            return (base.BinarySearch(value));
        }

        public int BinarySearch(T value, IComparer comparer)
        {
            return (base.BinarySearch(value, comparer));
        }

        public int BinarySearch(int index, int count, T value, IComparer comparer)
        {
            return (base.BinarySearch(index, count, value, comparer));
        }

        /// <summary>
        /// Given the index of one match, widens it to the whole run of equal neighbours and returns
        /// their indices in ascending order; a negative index gives an empty list. Example: in [1,
        /// 3, 3, 3, 5] with index 2, the downward walk prepends 1 and stops at the value 1, the
        /// upward walk adds 3 and stops at the value 5, giving [1, 2, 3].
        /// </summary>
        protected ArrayList<int> GetBinaryItems(int index)
        {
            ArrayList<int> retValue = new ArrayList<int>();
            if (index >= 0)
            {
                // Insert in middle index.
                retValue.Add(index);
                // Go down the list.
                for (int i = (index - 1); i >= 0; i--)
                {
                    if (((IComparable<T>)this[index]).CompareTo(this[i]) != 0)
                        break;

                    // Prepending keeps the result ascending while the walk moves downward.
                    retValue.Insert(0, i);
                }
                // Go up the list.
                for (int i = (index + 1); i < this.Count; i++)
                {
                    if (((IComparable<T>)this[index]).CompareTo(this[i]) != 0)
                        break;

                    retValue.Add(i);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Same walk as the overload above, with comparer deciding equality instead of
        /// IComparable&lt;T&gt;.
        /// </summary>
        protected ArrayList<int> GetBinaryItems(int index, IComparer comparer)
        {
            ArrayList<int> retValue = new ArrayList<int>();
            if (index >= 0)
            {
                // Insert in middle index.
                retValue.Add(index);
                // Go down the list.
                for (int i = (index - 1); i >= 0; i--)
                {
                    if (comparer.Compare(this[index], this[i]) != 0)
                        break;

                    retValue.Insert(0, i);
                }
                // Go up the list.
                for (int i = (index + 1); i < this.Count; i++)
                {
                    if (comparer.Compare(this[index], this[i]) != 0)
                        break;

                    retValue.Add(i);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Equal items are adjacent only in a sorted list, so BinarySearch lands on one of them and
        /// GetBinaryItems gathers the rest; the search uses the base's non-generic comparison while
        /// the widening casts to IComparable&lt;T&gt;.
        /// </summary>
        public ArrayList<int> BinarySearchAll(T value)
        {
            return GetBinaryItems(base.BinarySearch(value));
        }

        public ArrayList<int> BinarySearchAll(T value, IComparer comparer)
        {
            return GetBinaryItems(base.BinarySearch(value, comparer), comparer);
        }

        /// <summary>
        /// Removes each item equal to its left neighbour, so only adjacent duplicates go and the
        /// list should be sorted first. Walking from the end keeps unvisited indices valid after a
        /// removal. Example: [1, 1, 2, 2, 2] loses index 4, then 3, then 1, leaving [1, 2]; lists
        /// of zero or one item are untouched.
        /// </summary>
        public void RemoveDuplicate()
        {
            for (int i = (this.Count - 1); (i - 1) >= 0; i--)
            {
                if (((IComparable<T>)this[i]).CompareTo(this[i - 1]) == 0)
                    this.RemoveAt(i);
            }
        }

        /// <summary>
        /// Same backward pass, with comparer deciding equality.
        /// </summary>
        public void RemoveDuplicate(IComparer<T> comparer)
        {
            for (int i = (this.Count - 1); (i - 1) >= 0; i--)
            {
                if (comparer.Compare(this[i], this[i - 1]) == 0)
                    this.RemoveAt(i);
            }
        }

        /// <summary>
        /// Adds the item using binary search to determine its addition point.
        /// (Requires CompareTo Method Implementation)
        /// </summary>
        /// <param name="value">Item to add.</param>
        /// <returns>Index position item was added.</returns>
        public int BinaryAdd(T value)
        {
            int i = 0;

            if (this.Count == 0)
            {
                this.Add(value);
                return 0;
            }

            // A value equal to the first item goes before it and one equal to the last goes after
            // it, both without searching.
            if (((IComparable<T>)value).CompareTo(this[0]) <= 0)
            {
                this.Insert(0, value);
                return 0;
            }

            if (((IComparable<T>)value).CompareTo(this[this.Count - 1]) >= 0)
            {
                this.Add(value);
                return this.Count - 1;
            }

            {
                int low = 0, high = this.Count - 1;
                int compare;
                // Halving search; an exact match inserts at that position, ahead of the equal
                // item.
                while (low <= high)
                {
                    i = (low + high) / 2;
                    compare = ((IComparable<T>)value).CompareTo(this[i]);
                    if (compare == 0)
                    {
                        this.Insert(i, value);
                        return i;
                    }
                    else if (compare > 0)
                        low = i + 1;
                    else
                        high = i - 1;
                }
                // On a miss, i is the last midpoint, just before or just after the insertion
                // point, and this comparison picks which. Example: in [10, 20, 30, 40] adding 25
                // probes 20, then 30, ends with i = 2, and 25 < 30 inserts at 2.
                compare = ((IComparable<T>)value).CompareTo(this[i]);
                if (compare <= 0)
                {
                    this.Insert(i, value);
                }
                else
                {
                    // Pre-increment so both the insert and the returned index use the slot after
                    // i.
                    this.Insert(++i, value);
                }
            }

            return i;
        }


        /// <summary>
        /// Adds the item using binary search to determine its addition point.
        /// </summary>
        /// <param name="value">Item to add.</param>
        /// <returns>Index position item was added.</returns>
        public int BinaryAdd(T value, IComparer<T> comparer)
        {
            if (this.Count == 0)
            {
                this.Add(value);
                return 0;
            }

            if (comparer.Compare(value, this[0]) <= 0)
            {
                this.Insert(0, value);
                return 0;
            }

            if (comparer.Compare(value, this[this.Count - 1]) >= 0)
            {
                this.Add(value);
                return this.Count - 1;
            }

            {
                int index = 0;
                int low = 0, high = this.Count - 1;
                int compare;
                // Same search as BinaryAdd(T): an equal item gives the position, otherwise the
                // search ends next to where the value belongs, so the order is kept.
                while (low <= high)
                {
                    index = (low + high) / 2;
                    compare = comparer.Compare(value, this[index]);
                    if (compare == 0)
                    {
                        this.Insert(index, value);
                        return index;
                    }
                    else if (compare > 0)
                        low = index + 1;
                    else
                        high = index - 1;
                }

                // Step past index when the value sorts after it. Example: in [10, 20, 30, 40]
                // adding 35 probes 20, 30, then 40, ending with index 3; 35 < 40, so it inserts at
                // 3.
                if (comparer.Compare(value, this[index]) > 0)
                {
                    index++;
                }
                this.Insert(index, value);
                return index;
            }
        }


        /// <summary>
        /// Queue - Get/Remove an item from the front of the queue.
        /// </summary>
        public virtual T Dequeue()
        {
            // Index 0 is the queue front; on an empty list this read throws
            // ArgumentOutOfRangeException before anything is removed.
            T temp = this[0];
            this.RemoveAt(0);
            return temp;
        }

        /// <summary>
        /// Queue - Add an item to the end of the queue.
        /// </summary>
        /// <param name="obj">Object to queue.</param>
        public virtual void Enqueue(T obj)
        {
            // Enqueue and Push both append, so the end of the list is both the queue's back and
            // the stack's top.
            this.Add(obj);
        }

        /// <summary>
        /// Queue - Returns the item at the front of the queue.
        /// </summary>
        public virtual T QueuePeek()
        {
            return this[0];
        }

        /// <summary>
        /// Stack - Returns the item at the top of the stack.
        /// </summary>
        public virtual T StackPeek()
        {
            return this[this.Count - 1];
        }

        /// <summary>
        /// Stack - Get/Remove an item from the top of the stack.
        /// </summary>
        public virtual T Pop()
        {
            // On an empty list Count - 1 is -1 and the read throws before any removal.
            T obj = this[this.Count - 1];
            this.RemoveAt(this.Count - 1);
            return obj;
        }

        /// <summary>
        /// Stack - Add an item to the top of the stack.
        /// </summary>
        public virtual void Push(T obj)
        {
            this.Add(obj);
        }

        /// <summary>
        /// Linear scan that needs no ordering; returns the first index whose item compares equal,
        /// or -1.
        /// </summary>
        public int Search(T obj, IComparer comparer)
        {
            int index = 0;
            foreach (T item in this)
            {
                if (comparer.Compare(item, obj) == 0)
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Calls CompareTo on each stored item, so T must implement IComparable&lt;T&gt;.
        /// </summary>
        public int Search(T obj)
        {
            int index = 0;
            foreach (T item in this)
            {
                if (((IComparable<T>)item).CompareTo(obj) == 0)
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Collects every matching index in ascending order; no match gives an empty list, not
        /// null.
        /// </summary>
        public ArrayList<int> SearchAll(T obj, IComparer comparer)
        {
            ArrayList<int> ids = new ArrayList<int>();
            int id = 0;
            foreach (T item in this)
            {
                if (comparer.Compare(item, obj) == 0)
                    ids.Add(id);
                id++;
            }
            return ids;
        }

        public ArrayList<int> SearchAll(T obj)
        {
            ArrayList<int> ids = new ArrayList<int>();
            int id = 0;
            foreach (T item in this)
            {
                if (((IComparable<T>)item).CompareTo(obj) == 0)
                    ids.Add(id);
                id++;
            }
            return ids;
        }

        /// <summary>
        /// Copies the items in order into a new List&lt;T&gt;; adding to or removing from the
        /// result does not change this list.
        /// </summary>
        public List<T> ToList()
        {
            List<T> list = new List<T>();
            foreach (T item in this)
            {
                list.Add(item);
            }
            return list;
        }

        #endregion
    }
}
