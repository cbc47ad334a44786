/*
 * Per-run import state. The file contents, hidden flag, item name and passthrough data are read
 * live from the initiating args. Counters, a cancellation flag, error text, report lines and
 * results to persist are accumulated on this object.
 */
using System.Collections.Generic;
using System.Text;
using SelsaLia.Core.FileImportExport;

namespace SelsaLia.Core.UI
{
    public class ImportArgs
    {
        private readonly ImportInitiatedArgs _initial;

        public ImportArgs(ImportInitiatedArgs args)
        {
            // The args are not null-checked, so the forwarding properties throw later if null was
            // passed.
            _initial = args;
        }

        public ImportFileContents FileContents => _initial.FileContents;

        public bool MarkAsHidden => _initial.MarkAsHidden;

        public string ItemName => _initial.ItemName;

        public int TotalCount { get; set; }
        public int FailureCount { get; set; }
        public bool CancellationPending { get; set; }

        public StringBuilder Errors { get; } = new StringBuilder();
        public List<string> Report { get; } = new List<string>();
        public List<object> ResultsToPersist { get; } = new List<object>();

        public Dictionary<string, object> GeneralDataPassthrough => _initial.GeneralDataPassthrough;
    }
}
