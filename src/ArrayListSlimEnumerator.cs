using System;
using System.Collections;
using System.Collections.Generic;

namespace HelperLibrary
{
    /// <summary>
    /// Enumerates count items of an ArrayListSlim&lt;T&gt; from index, or to the end when count is
    /// -1. Each item is read through the list's indexer, so each read takes the list's lock.
    /// </summary>
    public class ArrayListSlimEnumerator<T> : IEnumerator<T>
    {
        #region Private Variables
        private ArrayListSlim<T> list;
        private int index;
        private int count;
        private int position;
        private T current;
        #endregion

        #region Constructors
        public ArrayListSlimEnumerator(ArrayListSlim<T> list, int index, int count)
        {
            this.list = list;
            this.index = index;
            this.count = count;
            this.Reset();
        }
        #endregion

        #region IEnumerator<T> Members
        public T Current
        {
            get { return this.current; }
        }

        object IEnumerator.Current
        {
            get { return this.current; }
        }

        public bool MoveNext()
        {
            // The end is read again on each step, so items added meanwhile are still reached.
            int end = this.count < 0 ? this.list.Count : this.index + this.count;
            if (this.position >= end)
            {
                return false;
            }

            this.current = this.list[this.position];
            this.position++;
            return true;
        }

        public void Reset()
        {
            this.position = this.index;
            this.current = default(T);
        }

        public void Dispose()
        {
        }
        #endregion
    }
}
