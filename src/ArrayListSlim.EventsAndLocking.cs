/*
 * Declares the change events of ArrayListSlim<T> and the lock settings and fields its list members
 * share. LockEnabled decides whether they use the ReaderWriterLockSlim, and MillisecondsTimeout
 * bounds how long they wait for it.
 */
namespace HelperLibrary
{
    #region Using
    using System;
    using System.Collections;
    using System.Threading;
    using System.ComponentModel;
    #endregion

    public partial class ArrayListSlim<T> : IArrayList<T>
    {
        #region Events

        public event EventHandler<EventArgs<int>> CountChanged;

        public event EventHandler<EventArgs<int, T>> IndexChanged;

        public event EventHandler<EventArgs<T>> Inserted;

        public event EventHandler<EventArgs<T>> Removed;

        /// <summary>
        /// Setting Cancel in a handler of an -ing event makes the operation return without changing
        /// the list.
        /// </summary>
        public event EventHandler<CancelEventArgs<T>> Inserting;

        public event EventHandler<CancelEventArgs<T>> Removing;

        public event EventHandler<CancelEventArgs<int, T>> IndexChanging;

        public event EventHandler<System.ComponentModel.CancelEventArgs> Clearing;

        public event EventHandler Cleared;

        public bool LockEnabled
        {
            get
            {
                return lockEnabled;
            }
            set
            {
                lockEnabled = value;
            }
        }

        public int MillisecondsTimeout
        {
            get
            {
                return millisecondsTimeout;
            }
            set
            {
                millisecondsTimeout = value;
            }
        }        

        /// <summary>
        /// get or sets the thread synchronization lock
        /// </summary>
        public ReaderWriterLockSlim ArrayLock
        {
            get { return this.arrayLock; }
            protected set { this.arrayLock = value; }
        }
        /// <summary>
        /// Recursion lets a thread that holds the write lock call members that take the read or
        /// write lock again. Clear, RemoveRange, InsertRange, Dequeue and Pop all do this.
        /// </summary>
        ReaderWriterLockSlim arrayLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public const string TimeoutMsg = "Timeout to enter locked object";

        private ArrayList<T> internalArray;
        /// <summary>
        /// -1 makes the TryEnter calls wait without limit. A positive value gives up after that
        /// many milliseconds, and the member then throws TimeoutException with TimeoutMsg.
        /// </summary>
        private int millisecondsTimeout = -1;
        private bool lockEnabled = true;
        #endregion
    }
}
