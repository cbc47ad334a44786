/*
 * Rethrows an exception after invoking the non-public Exception method InternalPreserveStackTrace
 * through reflection, so the original stack trace survives the throw statement.
 */
using System;
using System.Reflection;

namespace ApplicationControl.Core.Extensions
{
    /// <summary>
    /// Still can't help with deep exception.
    /// </summary>
    public static class ExceptionExtensions
    {
        public static void ReThrowPreservingStackTrace(this Exception exception)
        {
            typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(exception, null);
            throw exception;
        }
    }
}
