/*
 * Carry a typed Tag, or a typed Data and Tag, through ordinary, non-cancellable events. Each class
 * can be built either through a constructor or through the static Create factory, which gives the
 * same result.
 */
using System;

namespace HelperLibrary
{
    public class EventArgs<T> : EventArgs
    {
        private T tag;

        /// <summary>
        /// Tag stays default(T) until assigned.
        /// </summary>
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
        /// Builds the instance with the parameterless constructor and then sets Tag, matching what
        /// the one-argument constructor produces.
        /// </summary>
        public static EventArgs<T> Create(T tag)
        {
            EventArgs<T> e = new EventArgs<T>();
            e.Tag = tag;
            return e;
        }
    }

    public class EventArgs<TData, TTag> : EventArgs
    {
        private TTag tag;
        private TData data;

        /// <summary>
        /// Both Data and Tag stay at their type defaults until assigned.
        /// </summary>
        public EventArgs()
        { 
        }

        public EventArgs(TData data, TTag tag)
        {
            Data = data;
            Tag = tag;
        }

        public TData Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
        public TTag Tag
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
        /// Sets Data before Tag, as the two-argument constructor does; neither setter depends on
        /// the other.
        /// </summary>
        public static EventArgs<TData, TTag> Create(TData data, TTag tag)
        {
            EventArgs<TData, TTag> e = new EventArgs<TData, TTag>();
            e.Data = data;
            e.Tag = tag;
            return e;
        }
    }
}
