/*
 * Wraps an ArrayList<T> in a list, queue and stack API. When LockEnabled is set, reads of the
 * inner list run under the read lock and changes under the write lock, and a failed TryEnter
 * within MillisecondsTimeout throws TimeoutException. Most members that add or remove items first
 * raise a cancellable Inserting or Removing event, then raise Inserted or Removed plus
 * CountChanged afterwards. Composite members such as Clear, RemoveRange, InsertRange and
 * RemoveDuplicate hold the write lock while calling other public members, which re-enter the same
 * lock. Reverse and Sort change order but not membership, so they raise no events.
 */
namespace HelperLibrary
{
    #region Using
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using HelperLibrary;
    #endregion

    /// <summary>
    /// A thread safe replacement for ArrayList
    /// </summary>
    public partial class ArrayListSlim<T>
        : IArrayList<T>, ICloneable
    {
        #region Constructors

        public ArrayListSlim()
        {
            internalArray = new ArrayList<T>();
        }

        /// <summary>
        /// Items go in through Add, so each one takes the write lock and checks the events on its
        /// own. A null c throws NullReferenceException at c.Count before anything is added.
        /// </summary>
        public ArrayListSlim(ICollection<T> c)
        {
            internalArray = new ArrayList<T>(c.Count);
            foreach (T item in c)
            {
                Add(item);
            }
        }

        public ArrayListSlim(int capacity)
        {
            internalArray = new ArrayList<T>(capacity);
        }

        /// <summary>
        /// Chains to the parameterless constructor for an empty inner list, then applies the lock
        /// switch and the timeout. Passing -1 as the timeout keeps every lock wait unbounded.
        /// </summary>
        public ArrayListSlim(bool lockEnabled, int millisecondsTimeout)
            : this()
        {
            this.LockEnabled = lockEnabled;
            this.MillisecondsTimeout = millisecondsTimeout;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies count items, starting at list position index, into array starting at arrayIndex.
        /// The whole copy runs under one read lock, so no writer can change the list partway
        /// through. Negative index and arrayIndex are treated as 0, and a null array throws
        /// ProgramException.
        /// </summary>
        public void CopyTo(int index, T[] array, int arrayIndex, int count)
        {
            if (index < 0)
            {
                index = 0;
            }

            if (arrayIndex < 0)
            {
                arrayIndex = 0;
            }

            if (array == null)
            {
                throw new ProgramException("Invalid arguments");
            }

            // A negative count means fill the whole array. With a five-slot array and count -1,
            // count becomes 5, and the bounds check below then needs arrayIndex to be 0.
            if (count < 0)
            {
                count = array.Length;
            }

            // Both size checks run before any lock is taken, so bad arguments throw without
            // blocking. For example, an array of length 4 with arrayIndex 1 and count 4 gives 4 <
            // 5 and throws ProgramException.
            if (array.Length < (count + arrayIndex) || array.Length < (count - index))
            {
                throw new ProgramException("Invalid arguments");
            }

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when reading a global resource, only use the global resource
                    for (int i = 0; i < count; i++)
                    {
                        // Reading internalArray directly instead of this[] avoids taking the read
                        // lock once per item, which the outer read lock already covers.
                        array[arrayIndex + i] = internalArray[index + i];
                    }
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    array[arrayIndex + i] = internalArray[index + i];
                }
            }
        }

        public int IndexOf(T item)
        {
            int index = -1;
            // TryEnterReadLock lets other readers in at the same time but waits behind a writer.
            // The finally block releases the lock even when the inner call throws.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }
                try
                {
                    // when reading a global resource, only use the global resource
                    index = internalArray.IndexOf(item);
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                index = internalArray.IndexOf(item);
            }
            return index;
        }

        public void Insert(int index, T item)
        {
            // Inserting runs before the write lock is taken, so a handler does not block other
            // threads. A cancel returns before the lock is ever touched.
            if (Inserting != null)
            {
                CancelEventArgs<T> args = new CancelEventArgs<T>(item);
                args.Cancel = false;
                Inserting(this, args);
                if (args.Cancel)
                {
                    return;
                }
            }

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when modifying a global resource, only use the global resource
                    internalArray.Insert(index, item);
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalArray.Insert(index, item);
            }

            // Inserted and CountChanged fire after this member releases its lock. Count takes a
            // fresh read lock, so the reported number reflects the list at that moment, including
            // any change another thread made since the insert.
            if (Inserted != null)
            {
                Inserted(this, new EventArgs<T>(item));
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }
        }

        public void RemoveAt(int index)
        {
            T item;
            CancelEventArgs<T> args;
            // Unlike Insert, the item is fetched and Removing is raised inside the write lock. The
            // handler therefore sees the exact item about to go, and no other thread can change
            // the list before removal, but other threads wait while the handler runs. The
            // this[index] call re-enters as a read lock, which the recursion policy allows under a
            // held write lock.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    item = this[index];
                    if (Removing != null)
                    {
                        args = new CancelEventArgs<T>(item);
                        args.Cancel = false;
                        Removing(this, args);
                        // Returning from inside try still runs the finally block. A cancelled
                        // removal therefore releases the lock and raises neither Removed nor
                        // CountChanged.
                        if (args.Cancel)
                        {
                            return;
                        }
                    }

                    internalArray.RemoveAt(index);
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                item = this[index];
                if (Removing != null)
                {
                    args = new CancelEventArgs<T>(item);
                    args.Cancel = false;
                    Removing(this, args);
                    if (args.Cancel)
                    {
                        return;
                    }
                }

                internalArray.RemoveAt(index);
            }

            if (Removed != null)
            {
                Removed(this, new EventArgs<T>(item));
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }
        }

        public T this[int index]
        {
            get
            {
                T item;
                if (LockEnabled)
                {
                    if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                    {
                        throw new TimeoutException(TimeoutMsg);
                    }

                    try
                    {
                        // when reading a global resource always use the global resource
                        item = internalArray[index];
                    }
                    finally
                    {
                        ArrayLock.ExitReadLock();
                    }
                }
                else
                {
                    item = internalArray[index];
                }

                return item;
            }
            set
            {
                // IndexChanging receives the index and the new value before the lock is taken, and
                // a cancel leaves the slot as it was. Replacing a slot keeps the count, so only
                // IndexChanged follows, with no CountChanged.
                if (IndexChanging != null)
                {
                    CancelEventArgs<int, T> args = new CancelEventArgs<int, T>(index, value);
                    args.Cancel = false;
                    IndexChanging(this, args);
                    if (args.Cancel)
                    {
                        return;
                    }
                }

                if (LockEnabled)
                {
                    if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                    {
                        throw new TimeoutException(TimeoutMsg);
                    }

                    try
                    {
                        // when reading a global resource always use the global resource
                        internalArray[index] = value;
                    }
                    finally
                    {
                        ArrayLock.ExitWriteLock();
                    }
                }
                else
                {
                    internalArray[index] = value;
                }

                if (IndexChanged != null)
                {
                    IndexChanged(this, new EventArgs<int, T>(index, value));
                }
            }
        }

        public void Add(T item)
        {
            // Follows the same event order as Insert, but appends at the end of the inner list.
            if (Inserting != null)
            {
                CancelEventArgs<T> args = new CancelEventArgs<T>(item);
                args.Cancel = false;
                Inserting(this, args);
                if (args.Cancel)
                {
                    return;
                }
            }

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    internalArray.Add(item);
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalArray.Add(item);
            }

            if (Inserted != null)
            {
                Inserted(this, new EventArgs<T>(item));
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }
        }

        public void Clear()
        {
            // Clearing gets a plain CancelEventArgs with no item. If it is not cancelled, the
            // items are removed one by one under a single write lock. Each removal raises its own
            // Removing, Removed and CountChanged while that lock is still held, and then Cleared
            // and a final CountChanged fire. Cleared fires even if a Removing handler stopped the
            // loop early.
            if (Clearing != null)
            {
                System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
                args.Cancel = false;
                Clearing(this, args);
                if (args.Cancel)
                {
                    return;
                }
            }

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    internalClear();
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalClear();
            }

            if (Cleared != null)
            {
                Cleared(this, EventArgs.Empty);
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }
        }

        protected void internalClear()
        {
            // Removes from the front until the list is empty. A Removing handler that cancels
            // leaves Count unchanged, so the loop stops instead of retrying forever. With three
            // items and a cancel on the first, count stays 3, the check below matches, and all
            // three items are kept.
            int count = Count;
            while (Count > 0)
            {
                RemoveAt(0);
                // Count is compared with the value read before this RemoveAt, so any removal that
                // does not shrink the list ends the loop.
                if (count == Count)
                {
                    break;
                }
                count = Count;
            }
        }

        public bool Contains(T item)
        {
            bool code = false;

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when reading a global resource always use the global resource
                    code = internalArray.Contains(item);
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                code = internalArray.Contains(item);
            }

            return code;
        }

        /// <summary>
        /// Passes the room left after arrayIndex as count, so it fills the array from arrayIndex
        /// with items from the start of the list. The list must hold at least that many: with ten
        /// items and a four-slot array, items 0 to 3 are copied.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ProgramException("Invalid arguments");
            }

            // A negative arrayIndex makes this count larger than the array. With a length-4 array
            // and arrayIndex -1, count is 5, the callee clamps arrayIndex to 0, and 4 < 5 throws
            // ProgramException.
            CopyTo(0, array, arrayIndex, array.Length - arrayIndex);
        }

        public int Count
        {
            get
            {
                int code = 0;

                // Even the count is read under the read lock, so it is never taken partway through
                // another thread's write.
                if (LockEnabled)
                {
                    if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                    {
                        throw new TimeoutException(TimeoutMsg);
                    }

                    try
                    {
                        // when reading a global resource always use the global resource
                        code = internalArray.Count;
                    }
                    finally
                    {
                        ArrayLock.ExitReadLock();
                    }
                }
                else
                {
                    code = internalArray.Count;
                }

                return code;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                bool code = false;

                if (LockEnabled)
                {
                    if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                    {
                        throw new TimeoutException(TimeoutMsg);
                    }

                    try
                    {
                        // when reading a global resource always use the global resource
                        code = internalArray.IsReadOnly;
                    }
                    finally
                    {
                        ArrayLock.ExitReadLock();
                    }
                }
                else
                {
                    code = internalArray.IsReadOnly;
                }
                return code;
            }
        }

        public bool Remove(T item)
        {
            bool code = false;

            // Removing fires before the lock, and before it is known whether the item is present,
            // so a handler can be asked about an item that is not in the list. A cancel returns
            // false.
            if (Removing != null)
            {
                CancelEventArgs<T> args = new CancelEventArgs<T>(item);
                args.Cancel = false;
                Removing(this, args);
                if (args.Cancel)
                {
                    return code;
                }
            }

            // Contains and Remove run under the same write lock, so the returned flag matches what
            // the list held when Remove ran. That flag alone decides whether Removed and
            // CountChanged fire.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.Contains(item);
                    internalArray.Remove(item);
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                code = internalArray.Contains(item);
                internalArray.Remove(item);
            }

            // The events are raised only when an item was removed.
            if (code && Removed != null)
            {
                Removed(this, new EventArgs<T>(item));
            }
            if (code && CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }

            return code;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The enumerator is handed this wrapper, not internalArray. The non-generic
            // GetEnumerator below builds the same enumerator with the same arguments.
            return new ArrayListSlimEnumerator<T>(this, 0, -1);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new ArrayListSlimEnumerator<T>(this, 0, -1);
        }

        public object Clone()
        {
            object code = null;

            // MemberwiseClone copies fields only, so the clone shares internalArray and arrayLock
            // with this list and starts with the same lock settings and event handlers. Items
            // changed through either list show up in both.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                // when reading a global resource always use the global resource
                try
                {
                    code = base.MemberwiseClone();
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                code = base.MemberwiseClone();
            }

            return code;
        }

        protected void InternalRemoveDuplicate()
        {
            // Compares each item with the one before it and removes the later one when they
            // compare equal, so only adjacent duplicates go. [1,1,2,2] becomes [1,2], while
            // [1,2,1] is left alone. Walking down from the end keeps lower indexes valid after
            // each RemoveAt.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (i - 1 >= 0)
                {
                    // The cast throws InvalidCastException when T does not implement
                    // IComparable<T>. Each RemoveAt raises Removing, so a handler can keep a
                    // duplicate in place.
                    if (((IComparable<T>)this[i]).CompareTo(this[i - 1]) == 0)
                    {
                        RemoveAt(i);
                    }
                }
            }

        }
        protected void InternalRemoveDuplicate(IComparer<T> comparer)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (i - 1 >= 0)
                {
                    // Same pass as the overload above, but equality is decided by comparer. A null
                    // comparer throws NullReferenceException as soon as the list holds two items.
                    if (comparer.Compare(this[i], this[i - 1]) == 0)
                    {
                        RemoveAt(i);
                    }
                }
            }
        }

        public void RemoveDuplicate()
        {
            // Reads the lockEnabled field, which is the value behind LockEnabled. The write lock
            // covers the whole pass so no other thread inserts between comparisons, and the nested
            // this[] and RemoveAt calls re-enter it.
            if (lockEnabled)
            {
                if (this.ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    InternalRemoveDuplicate();
                }
                finally
                {
                    this.ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                InternalRemoveDuplicate();
            }
        }
        public void RemoveDuplicate(IComparer<T> comparer)
        {
            if (lockEnabled)
            {
                if (this.ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    InternalRemoveDuplicate(comparer);
                }
                finally
                {
                    this.ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                InternalRemoveDuplicate(comparer);
            }
        }

        public int BinaryAdd(T value)
        {
            // The result comes from the inner BinaryAdd. -1 is returned only when Inserting
            // cancels.
            int code = -1;

            if (Inserting != null)
            {
                CancelEventArgs<T> args = new CancelEventArgs<T>(value);
                args.Cancel = false;
                Inserting(this, args);
                if (args.Cancel)
                {
                    return code;
                }
            }

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.BinaryAdd(value);
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                code = internalArray.BinaryAdd(value);
            }

            // As in Add, Inserted and CountChanged fire after the write lock is released.
            if (Inserted != null)
            {
                Inserted(this, new EventArgs<T>(value));
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }

            return code;

        }

        public int BinaryAdd(T value, IComparer<T> comparer)
        {
            int code = -1;

            if (Inserting != null)
            {
                CancelEventArgs<T> args = new CancelEventArgs<T>(value);
                args.Cancel = false;
                Inserting(this, args);
                if (args.Cancel)
                {
                    return code;
                }
            }

            // The comparer goes to the inner list exactly as given, whereas Search, Sort and
            // BinarySearch wrap theirs in a new Comparer<T>.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.BinaryAdd(value, comparer);
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                code = internalArray.BinaryAdd(value, comparer);
            }

            if (Inserted != null)
            {
                Inserted(this, new EventArgs<T>(value));
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }

            return code;

        }

        public T Dequeue()
        {
            T code;
            CancelEventArgs<T> args;

            // The peek, the Removing event and the removal all happen under one write lock, so the
            // item shown to the handler is the item dequeued. QueuePeek re-enters as a read lock
            // under that write lock.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when reading a global resource always use the global resource
                    code = QueuePeek();
                    if (Removing != null)
                    {
                        args = new CancelEventArgs<T>(code);
                        args.Cancel = false;
                        Removing(this, args);
                        if (args.Cancel)
                        {
                            // A cancel returns default(T) through the finally block, which
                            // releases the lock, and raises no Removed or CountChanged.
                            return default(T);
                        }
                    }
                    code = internalArray.Dequeue();
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                code = QueuePeek();
                if (Removing != null)
                {
                    args = new CancelEventArgs<T>(code);
                    args.Cancel = false;
                    Removing(this, args);
                    if (args.Cancel)
                    {
                        return default(T);
                    }
                }
                code = internalArray.Dequeue();
            }

            if (Removed != null)
            {
                Removed(this, new EventArgs<T>(code));
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }
            return code;
        }

        public void Enqueue(T obj)
        {
            // Follows the same event order as Add, with the item passed to the inner Enqueue.
            if (Inserting != null)
            {
                CancelEventArgs<T> args = new CancelEventArgs<T>(obj);
                args.Cancel = false;
                Inserting(this, args);
                if (args.Cancel)
                {
                    return;
                }
            }

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    internalArray.Enqueue(obj);
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalArray.Enqueue(obj);
            }

            if (Inserted != null)
            {
                Inserted(this, new EventArgs<T>(obj));
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }

        }

        public T QueuePeek()
        {
            T code;

            // Reads the front of the queue without removing it. Dequeue calls this while already
            // holding the write lock.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.QueuePeek();
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                code = internalArray.QueuePeek();
            }
            return code;
        }

        public T StackPeek()
        {
            T code;

            // Reads the top of the stack without removing it. Pop calls this while already holding
            // the write lock.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.StackPeek();
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                code = internalArray.StackPeek();
            }
            return code;
        }

        public T Pop()
        {
            T code;
            CancelEventArgs<T> args;

            // Mirrors Dequeue: StackPeek, the Removing event and internalArray.Pop all run under
            // one write lock, and a cancel returns default(T).
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when reading a global resource always use the global resource
                    code = StackPeek();
                    if (Removing != null)
                    {
                        args = new CancelEventArgs<T>(code);
                        args.Cancel = false;
                        Removing(this, args);
                        if (args.Cancel)
                        {
                            return default(T);
                        }
                    }
                    code = internalArray.Pop();
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                code = StackPeek();
                if (Removing != null)
                {
                    args = new CancelEventArgs<T>(code);
                    args.Cancel = false;
                    Removing(this, args);
                    if (args.Cancel)
                    {
                        return default(T);
                    }
                }
                code = internalArray.Pop();
            }

            if (Removed != null)
            {
                Removed(this, new EventArgs<T>(code));
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }
            return code;
        }

        public void Push(T obj)
        {
            // Follows the same event order as Add, with the item passed to the inner Push.
            if (Inserting != null)
            {
                CancelEventArgs<T> args = new CancelEventArgs<T>(obj);
                args.Cancel = false;
                Inserting(this, args);
                if (args.Cancel)
                {
                    return;
                }
            }

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    internalArray.Push(obj);
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalArray.Push(obj);
            }

            if (Inserted != null)
            {
                Inserted(this, new EventArgs<T>(obj));
            }
            if (CountChanged != null)
            {
                CountChanged(this, new EventArgs<int>(Count));
            }

        }

        public int Search(T obj, IComparer<T> comparer)
        {
            int code = -1;

            // The caller's IComparer<T> is wrapped in a new Comparer<T> on every call before it
            // reaches the inner search.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.Search(obj, new Comparer<T>(comparer));
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                code = internalArray.Search(obj, new Comparer<T>(comparer));
            }

            return code;
        }

        public int Search(T obj)
        {
            int code = -1;

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.Search(obj);
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                code = internalArray.Search(obj);
            }

            return code;
        }

        public int BinarySearch(T value)
        {
            int code = -1;

            // A binary search assumes the list is already ordered by the same comparison. The read
            // lock keeps writers from reordering the list during the search.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.BinarySearch(value);
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                code = internalArray.BinarySearch(value);
            }

            return code;
        }

        public int BinarySearch(T value, IComparer<T> comparer)
        {
            int code = -1;

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.BinarySearch(value, new Comparer<T>(comparer));
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                code = internalArray.BinarySearch(value, new Comparer<T>(comparer));
            }

            return code;
        }

        public int BinarySearch(int index, int count, T value, IComparer<T> comparer)
        {
            int code = -1;
            // index and count pass unchanged to the inner search, limiting it to that range, and
            // no range check happens here.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    code = internalArray.BinarySearch(index, count, value, new Comparer<T>(comparer));
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                code = internalArray.BinarySearch(index, count, value, new Comparer<T>(comparer));
            }

            return code;
        }

        public void AddRange(ICollection<T> c)
        {
            // Each item goes through Add, so each one takes and releases the write lock separately
            // and raises its own events. Other threads can interleave between items, and a
            // cancelled item is skipped while the rest continue.
            foreach (T item in c)
            {
                Add(item);
            }
        }

        public void AddRange(System.Collections.ICollection c)
        {
            // Each element is cast to T. An element of the wrong type throws InvalidCastException
            // at that point, and the items before it stay added.
            foreach (object item in c)
            {
                Add((T)item);
            }
        }

        public void CopyTo(T[] array)
        {
            // Equivalent to CopyTo(array, 0), so the copy count becomes array.Length.
            CopyTo(array, 0);
        }

        public IEnumerator<T> GetEnumerator(int index, int count)
        {
            return new ArrayListSlimEnumerator<T>(this, index, count);
        }

        public int IndexOf(T value, int startIndex)
        {
            int index = -1;
            // startIndex and count pass straight to the inner list. The same holds for the
            // LastIndexOf overloads below, and no range check happens in this wrapper.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }
                try
                {
                    // when reading a global resource, only use the global resource
                    index = internalArray.IndexOf(value, startIndex);
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                index = internalArray.IndexOf(value, startIndex);
            }
            return index;
        }

        public int IndexOf(T value, int startIndex, int count)
        {
            int index = -1;
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }
                try
                {
                    // when reading a global resource, only use the global resource
                    index = internalArray.IndexOf(value, startIndex, count);
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                index = internalArray.IndexOf(value, startIndex, count);
            }
            return index;
        }

        public void InsertRange(int index, ICollection<T> c)
        {
            // The write lock is held across the whole loop so the items land together, and each
            // Insert re-enters it and raises Inserting while it is held. idx advances after each
            // insert, so items keep collection order: inserting a and b at 2 puts a at 2 and b at
            // 3.
            int idx = index;

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    foreach (T item in c)
                    {
                        Insert(idx, item);
                        idx++;
                    }
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                foreach (T item in c)
                {
                    Insert(idx, item);
                    idx++;
                }
            }
        }

        public int LastIndexOf(T value)
        {
            int index = -1;
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }
                try
                {
                    // when reading a global resource, only use the global resource
                    index = internalArray.LastIndexOf(value);
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                index = internalArray.LastIndexOf(value);
            }
            return index;
        }

        public int LastIndexOf(T value, int startIndex)
        {
            int index = -1;
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }
                try
                {
                    // when reading a global resource, only use the global resource
                    index = internalArray.LastIndexOf(value, startIndex);
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                index = internalArray.LastIndexOf(value, startIndex);
            }
            return index;
        }

        public int LastIndexOf(T value, int startIndex, int count)
        {
            int index = -1;
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }
                try
                {
                    // when reading a global resource, only use the global resource
                    index = internalArray.LastIndexOf(value, startIndex, count);
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                index = internalArray.LastIndexOf(value, startIndex, count);
            }
            return index;
        }

        public void RemoveRange(int index, int count)
        {
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // index is never advanced because each RemoveAt shifts later items down. On
                    // [a,b,c,d], index 1 and count 2 removes b and then c, leaving [a,d]. A
                    // cancelled RemoveAt still uses up one of the count iterations.
                    for (int i = 0; i < count; i++)
                    {
                        RemoveAt(index);
                    }
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    RemoveAt(index);
                }
            }
        }

        public void Reverse()
        {
            // Only the write lock is taken, since reordering fires no events.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    internalArray.Reverse();
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalArray.Reverse();
            }
        }

        public void Reverse(int index, int count)
        {
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    internalArray.Reverse(index, count);
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalArray.Reverse(index, count);
            }
        }

        public void Sort()
        {
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    internalArray.Sort();
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalArray.Sort();
            }
        }

        public void Sort(IComparer<T> comparer)
        {
            // The comparer is wrapped in a new Comparer<T> before the inner sort, as in the ranged
            // overload below.
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    internalArray.Sort(new Comparer<T>(comparer));
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalArray.Sort(new Comparer<T>(comparer));
            }
        }

        public void Sort(int index, int count, IComparer<T> comparer)
        {
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterWriteLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    internalArray.Sort(index, count, new Comparer<T>(comparer));
                }
                finally
                {
                    ArrayLock.ExitWriteLock();
                }
            }
            else
            {
                internalArray.Sort(index, count, new Comparer<T>(comparer));
            }
        }

        public ArrayListSlim<int> SearchAll(T obj)
        {
            // Results go into a new ArrayListSlim<int> with default settings: lock on and
            // unbounded wait. Filling it takes that list's own lock, which is separate from this
            // list's read lock held around the search. No other thread holds a reference to the
            // new list yet.
            ArrayListSlim<int> indexes = new ArrayListSlim<int>();

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    indexes.AddRange(internalArray.SearchAll(obj));
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                indexes.AddRange(internalArray.SearchAll(obj));
            }

            return indexes;
        }

        public ArrayListSlim<int> SearchAll(T obj, IComparer<T> comparer)
        {
            ArrayListSlim<int> indexes = new ArrayListSlim<int>();

            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    indexes.AddRange(internalArray.SearchAll(obj, new Comparer<T>(comparer)));
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                indexes.AddRange(internalArray.SearchAll(obj, new Comparer<T>(comparer)));
            }

            return indexes;
        }

        public ArrayListSlim<int> BinarySearchAll(T value)
        {
            // Collects results the same way as SearchAll, but uses the inner binary variant, which
            // assumes an ordered list.
            ArrayListSlim<int> indexes = new ArrayListSlim<int>();
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    indexes.AddRange(internalArray.BinarySearchAll(value));
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                indexes.AddRange(internalArray.BinarySearchAll(value));
            }

            return indexes;
        }

        public ArrayListSlim<int> BinarySearchAll(T value, IComparer<T> comparer)
        {
            ArrayListSlim<int> indexes = new ArrayListSlim<int>();
            if (LockEnabled)
            {
                if (ArrayLock.TryEnterReadLock(MillisecondsTimeout) == false)
                {
                    throw new TimeoutException(TimeoutMsg);
                }

                try
                {
                    // when maniuplating a global resource always use the global resource
                    indexes.AddRange(internalArray.BinarySearchAll(value, new Comparer<T>(comparer)));
                }
                finally
                {
                    ArrayLock.ExitReadLock();
                }
            }
            else
            {
                indexes.AddRange(internalArray.BinarySearchAll(value, new Comparer<T>(comparer)));
            }

            return indexes;
        }

        #endregion
    }
}
