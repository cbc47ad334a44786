/*
 * Holds one queued log entry's id, key and value for JSON.
 */
namespace ApplicationControl.Core
{
    public class OfflineRALRepresentation
    {
        public int Id;
        public string Key;
        public string Value;
    }
}
