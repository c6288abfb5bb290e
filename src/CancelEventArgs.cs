/*
 * Extend the cancellable event arguments with a typed Tag, or with a typed Data and Tag, so a
 * handler can both read context and set Cancel to veto the action. Values are only stored; nothing
 * here acts on Cancel.
 */
using System.ComponentModel;

namespace HelperLibrary
{
    public class CancelEventArgs<TTag> : CancelEventArgs
    {
        private TTag _Tag;

        /// <summary>
        /// Tag stays default(TTag) and Cancel stays false until set.
        /// </summary>
        public CancelEventArgs()
        {
        }

        public CancelEventArgs(TTag tag)
        {
            Tag = tag;
        }

        /// <summary>
        /// Sets the veto state up front, for example to make cancellation the default that handlers
        /// must clear.
        /// </summary>
        public CancelEventArgs(TTag tag, bool cancel)
        {
            Tag = tag;
            Cancel = cancel;
        }

        public TTag Tag
        {
            get
            {
                return _Tag;
            }
            set
            {
                _Tag = value;
            }
        }
    }

    public class CancelEventArgs<TData, TTag> : CancelEventArgs
    {
        private TData _Data;
        private TTag _Tag;

        public CancelEventArgs()
        {
        }

        public CancelEventArgs(TData data, TTag tag)
        {
            Data = data;
            Tag = tag;
        }

        /// <summary>
        /// Reuses the two-argument constructor and then applies Cancel.
        /// </summary>
        public CancelEventArgs(TData data, TTag tag, bool cancel)
            : this(data, tag)
        {
            Cancel = cancel;
        }

        public TData Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }
        public TTag Tag
        {
            get
            {
                return _Tag;
            }
            set
            {
                _Tag = value;
            }
        }
    }
}
