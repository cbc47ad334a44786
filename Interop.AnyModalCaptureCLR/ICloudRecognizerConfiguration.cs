/*
 * Holds the settings a cloud recognizer is built from: engine addresses, server connection, client
 * details, channel, timeouts, connect attempts, strategy selectors and load-balancing weights.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("B8568E6D-66E5-4CEE-B797-CA292A034AB5")]
    public interface ICloudRecognizerConfiguration : IRefObject, IDisposable
    {
        string channel { get; set; }
        IClientDetails clientDetails { get; set; }
        /// <summary>
        /// The tuning values from here through timeLimitToContactCloudServers have setters only, so
        /// callers cannot read back what they set.
        /// </summary>
        int cloudCallTimeout { set; }
        int cloudConnectAttempts { set; }
        int cloudConnectionTimeout { set; }
        IDictationEngineInfo[] cloudRecognizerAddresses { get; set; }
        string connectionDetails { get; set; }
        /// <summary>
        /// Seven load-balancing setters: six take float importances, and loadBalancingNumCandidates
        /// takes an int.
        /// </summary>
        float loadBalancingClientsImportance { set; }
        float loadBalancingCpuImportance { set; }
        float loadBalancingMemoryImportance { set; }
        int loadBalancingNumCandidates { set; }
        float loadBalancingPingImportance { set; }
        float loadBalancingRecognizerImportance { set; }
        float loadBalancingUserImportance { set; }
        int recordingStrategy { set; }
        int selectionMethodology { set; }
        IServerConnection serverConnection { get; set; }
        int socketReconnectTimeout { set; }
        int timeLimitToContactCloudServers { set; }
        /// <summary>
        /// The last four members can be both read and written, unlike the setter-only tuning values
        /// above them.
        /// </summary>
        int slowPingResponseThreshold { get; set; }
        int cloudConnectionRetryIntervalInSeconds { get; set; }
        bool connectParallel { get; set; }
        bool usingLegacyCloud { get; set; }
    }
}
