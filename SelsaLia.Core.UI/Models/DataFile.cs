/*
 * Base for a file format that imports items from a path and exports one item to a path.
 */
using System.Collections.Generic;

namespace SelsaLia.Core.UI.Models
{
    public abstract class DataFile
    {
        public string FileFilterExt { get; set; }
        public abstract IEnumerable<object> Import(string importFilePath);
        public abstract bool Export(object item, string exportFilePath);
    }
}
