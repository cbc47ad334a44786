namespace SelsaLia.Core
{
    /// <summary>
    /// Facts about this machine (processor, memory, network, system) reported with the user's
    /// recognition data.
    /// </summary>
    public interface IBenchmark
    {
        string CpuName { get; }
        string CpuSpeed { get; }
        string PassMark { get; }
        string IpAddress { get; }
        string MachineName { get; }
        string TotalMemory { get; }
        string OSName { get; }
        int CpuCores { get; }
        string NetworkType { get; }
        string NetworkAdapterName { get; }
    }
}
