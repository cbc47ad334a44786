/*
 * Declares environment queries: four returning strings and one returning a HostType value.
 */
namespace Configuration.Core
{
	public interface IEnvironmentExt
	{
        string GetApplicationVersion();
        HostType GetHostType();
        string GetClientMachineName();
        string GetMachineLogonName();
        string GetVmUsbSplitInfo();
	}
}
