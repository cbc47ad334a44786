/*
 * Cancelable event arguments that carry a read-only value; GenericCommand's Executing handlers set
 * Cancel to skip running the command.
 */
using System.ComponentModel;

namespace WelreVan.Common
{
    public class CancelEventArgs<T> : CancelEventArgs
    {
        private readonly T _value;

        public CancelEventArgs(T value)
        {
            _value = value;
        }

        public T Value => _value;
    }
}
