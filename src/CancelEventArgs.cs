using System.ComponentModel;

namespace HelperLibrary
{
    /// <summary>
    /// Cancellable event data with a typed Tag; Cancel is inherited and starts false unless passed
    /// in.
    /// </summary>
    public class CancelEventArgs<TTag> : CancelEventArgs
    {
        private TTag _Tag;

        public CancelEventArgs()
        {
        }

        public CancelEventArgs(TTag tag)
        {
            Tag = tag;
        }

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
}
