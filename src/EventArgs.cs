using System;

namespace HelperLibrary
{
    /// <summary>
    /// Event data carrying one value of any type in Tag; the value is stored as given.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        private T tag;

        public EventArgs()
        { 
        }

        public EventArgs(T tag)
        {
            Tag = tag;
        }

        public T Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        /// <summary>
        /// Same result as the Tag constructor, offered as a factory for call sites that prefer a
        /// method.
        /// </summary>
        public static EventArgs<T> Create(T tag)
        {
            EventArgs<T> e = new EventArgs<T>();
            e.Tag = tag;
            return e;
        }
    }
}
