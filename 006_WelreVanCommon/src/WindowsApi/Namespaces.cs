// Namespaces of the Windows API wrapper that callers import and that hold nothing used on macOS.
namespace WelreVan.Common.WindowsApi.Core
{
}
