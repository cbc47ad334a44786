/*
 * Wraps an object array for COM scripts, with AutoDual exposing both early-bound and late-bound
 * access. The array cannot be null, and this class only reads it.
 */
using System;
using System.Runtime.InteropServices;

namespace FDScriptingContract.Models
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ScriptingArray
    {
        private readonly object[] _array;

        public ScriptingArray(object[] array)
        {
            _array = array ?? throw new ArgumentNullException(nameof(array));
        }

        public int Length => Count;

        public int Count => _array.Length;

        public object GetAt(int index)
        {
            return Get(index);
        }

        public object Get(int index)
        {
            return _array?[index];
        }

        /// <summary>
        /// Joins the items' string forms with commas: {1, "a", true} gives "1,a,True".
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", _array);
        }
    }
}
