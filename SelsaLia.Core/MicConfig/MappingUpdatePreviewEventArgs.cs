/*
 * Extends the mapping-updated event arguments with a settable CancelUpdate flag for handlers.
 */
namespace SelsaLia.Core.MicConfig
{
    public class MappingUpdatePreviewEventArgs : MappingUpdatedEventArgs
    {
        public bool CancelUpdate { get; set; }
    }
}
