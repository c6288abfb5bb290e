using System.Collections.Generic;

namespace HelperLibrary
{
    /// <summary>
    /// List interface of ArrayListSlim&lt;T&gt;.
    /// </summary>
    public interface IArrayList<T> : IList<T>
    {
    }
}
