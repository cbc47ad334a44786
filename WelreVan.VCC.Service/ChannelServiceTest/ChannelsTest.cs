// The channel test harness's namespace, which the test contracts import.
namespace WelreVan.VCC.ChannelsTest
{
}
