/*
 * Event arguments carrying one typed value, or two in the subclass; Value can be reassigned, while
 * Value2 is fixed at construction.
 */
using System;

namespace WelreVan.Common
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    public class EventArgs<T, U> : EventArgs<T>
    {
        private readonly U m_value2;

        public EventArgs(T value, U value2) : base(value)
        {
            m_value2 = value2;
        }

        public U Value2 => m_value2;
    }


}
