/*
 * Lists browser kinds as enum values; None is zero, the default.
 */
namespace SelsaLia.macOS.Lib
{
	public enum BrowserType
	{
		None = 0,
		AVClient = 1,
		GoogleChrome = 2,
		Edge = 3,
		Firefox = 4
	}
}
