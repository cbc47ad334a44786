using System;

namespace SelsaLia.Core.Config
{
    /// <summary>
    /// A login that did not complete because a newer login or a logout superseded it. It has been
    /// handled where it was thrown, so callers only log it.
    /// </summary>
    public class HandledLoginException : Exception
    {
        public HandledLoginException(string message)
            : base(message)
        {
        }
    }
}
