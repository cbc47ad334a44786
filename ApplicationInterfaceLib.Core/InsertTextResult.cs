/*
 * Result of a text insertion: the inserted text, the resulting context and, optionally, the
 * context before it.
 */
namespace ApplicationInterfaceLib.Core
{
    public class InsertTextResult
    {
        private Context _originalContext;
        public string InsertedText { get; set; }
        public Context Context { get; set; }
        /// <summary>
        /// Null is stored as a new Context, so after any assignment IsOriginalContextSupported is
        /// true.
        /// </summary>
        public Context OriginalContext { get { return _originalContext;}
            set { _originalContext = value ?? new Context(); }
        }
        public bool IsOriginalContextSupported { get { return _originalContext != null; } }

        public InsertTextResult() {
            Context = new Context();
            InsertedText = string.Empty;
        }
    }
}
