using System;
using System.Collections.Generic;

namespace SelsaLia.Core.FileImportExport
{
    /// <summary>
    /// What the user chose when starting an import: the file contents, the name of the item
    /// imported into, whether the imported entries are hidden, and data passed through untouched.
    /// </summary>
    public class ImportInitiatedArgs : EventArgs
    {
        public ImportFileContents FileContents { get; set; }

        public string ItemName { get; set; }

        public bool MarkAsHidden { get; set; }

        public Dictionary<string, object> GeneralDataPassthrough { get; set; } = new Dictionary<string, object>();
    }
}
