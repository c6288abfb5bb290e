using System.Collections.Generic;

namespace HelperLibrary
{
    /// <summary>
    /// Compares two lists by key: items of the same key are those whose CompareTo gives 0. Analyze
    /// sorts the items that differ into four lists; items that are Equals go in none.
    /// </summary>
    public class Compare2Lists<T>
    {
        #region Properties
        /// <summary>
        /// Items of list A with no item of the same key in list B.
        /// </summary>
        public ArrayListSlim<T> NewListA { get; private set; }
        /// <summary>
        /// Items of list B with no item of the same key in list A.
        /// </summary>
        public ArrayListSlim<T> NewListB { get; private set; }
        /// <summary>
        /// Items of list A whose item of the same key in list B is not Equals to them.
        /// </summary>
        public ArrayListSlim<T> UnmatchedListA { get; private set; }
        /// <summary>
        /// The items of list B of the same key as those in UnmatchedListA.
        /// </summary>
        public ArrayListSlim<T> UnmatchedListB { get; private set; }
        #endregion

        #region Methods
        public void Analyze(ArrayListSlim<T> listA, ArrayListSlim<T> listB)
        {
            IComparer<T> comparer = System.Collections.Generic.Comparer<T>.Default;
            this.NewListA = new ArrayListSlim<T>();
            this.NewListB = new ArrayListSlim<T>();
            this.UnmatchedListA = new ArrayListSlim<T>();
            this.UnmatchedListB = new ArrayListSlim<T>();
            List<T> itemsB = new List<T>(listB);

            foreach (T itemA in listA)
            {
                int index = itemsB.FindIndex(itemB => comparer.Compare(itemA, itemB) == 0);
                if (index < 0)
                {
                    this.NewListA.Add(itemA);
                    continue;
                }

                if (!itemA.Equals(itemsB[index]))
                {
                    this.UnmatchedListA.Add(itemA);
                    this.UnmatchedListB.Add(itemsB[index]);
                }
                // What is left of B at the end has no item of the same key in A.
                itemsB.RemoveAt(index);
            }

            foreach (T itemB in itemsB)
            {
                this.NewListB.Add(itemB);
            }
        }
        #endregion
    }
}
