namespace HelperLibrary
{
    /// <summary>
    /// Event data of ArrayList&lt;T&gt;.ItemInserted and ItemRemoved; Tag holds the item.
    /// </summary>
    public class ArrayListEventArgs<T> : EventArgs<T>
    {
        public ArrayListEventArgs(T item)
            : base(item)
        {
        }
    }
}
