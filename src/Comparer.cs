using System.Collections;
using System.Collections.Generic;

namespace HelperLibrary
{
    /// <summary>
    /// Hands a typed IComparer&lt;T&gt; on as a non-generic IComparer, for the ArrayList methods
    /// that take one.
    /// </summary>
    public class Comparer<T> : IComparer
    {
        private IComparer<T> comparer;

        public Comparer(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

        public int Compare(object x, object y)
        {
            return this.comparer.Compare((T)x, (T)y);
        }
    }
}
