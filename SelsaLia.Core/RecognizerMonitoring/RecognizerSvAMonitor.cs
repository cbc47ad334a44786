using System.Reflection;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// Follows the recognizer's speed-versus-accuracy setting: the recognizer reports when it has
    /// dropped to zero (fastest, least accurate, e.g. under heavy load) and when it is back. Each
    /// change is logged.
    /// </summary>
    public class RecognizerSvAMonitor : ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IAsyncRecognizer _recognizer;

        public CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        public RecognizerSvAMonitor()
        {
            CommonResourceProvider.Instance.Subscribe(this);
        }

        public void UpdateCommonResources(CommonResourcesBundle bundle)
        {
            if (_recognizer != null)
            {
                _recognizer.zeroSpeedVsAccuracy -= Recognizer_ZeroSpeedVsAccuracy;
            }

            _recognizer = bundle.AsyncRecognizer;
            if (_recognizer != null)
            {
                _recognizer.zeroSpeedVsAccuracy += Recognizer_ZeroSpeedVsAccuracy;
            }
        }

        private void Recognizer_ZeroSpeedVsAccuracy(IAsyncRecognizer source, bool isZero)
        {
            _log.Warn($"speed vs accuracy is zero: {isZero}");
        }
    }
}
