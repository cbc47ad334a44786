/*
 * Reports operating system info, version and build, each as text.
 */
namespace SelsaLia.Contracts.UI
{
    public interface IAppVersion
    {
        string GetOSInfo();
        string GetVersion();
        string GetBuild();
    }
}
