/*
 * Holds process-wide factories as static settable properties, each given its default
 * implementation by the static constructor; assigning a property replaces that factory for every
 * later read.
 */
using log4net;
using Interop.AnyModalCaptureCLR;

namespace ApplicationControl.Core
{
	public static class AmccFactories
	{
		public static IAsyncRecognizerFactory RecognizerFactory { get; set; }
		public static IServerConnectionFactory ServerConnectionFactory { get; set; }
		public static ICaptureFactory CaptureFactory { get; set; }
		public static ICloudFactory CloudFactory { get; set; }

		static AmccFactories()
		{
			RecognizerFactory = new AsyncRecognizerFactory();
			ServerConnectionFactory = new ServerConnectionFactory();
			CaptureFactory = new CaptureFactory();
			CloudFactory = new CloudFactory();
		}
	}
}
