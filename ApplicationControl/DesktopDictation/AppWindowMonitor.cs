/*
 * Polls an IAppWindow once a second on a timer thread and raises WindowClosed whenever IsValid
 * returns false. Monitoring starts in the constructor and runs until Dispose is called. Dispose
 * sets a volatile flag that each callback checks first, so a tick already under way returns early.
 * An exception from IsValid or a handler is logged and the timer is disposed, which ends
 * monitoring.
 */
using System;
using DesktopDictation.DictationTarget;
using System.Threading;
using System.Reflection;
using log4net;

namespace DesktopDictation
{
    public class AppWindowMonitor: IDisposable
    {
        public delegate void WindowClosedEventHandler();
        public event WindowClosedEventHandler WindowClosed;
        public IAppWindow AppWindow
        {
            get;
            private set;
        }

        private const int MonitorWindowFrequencyInMilliseconds = 1000;
        private Timer _monitorWindowTimer;
        /// <summary>
        /// Written by Dispose and read on timer threads; volatile so a running tick sees the stop
        /// without a lock.
        /// </summary>
        private volatile bool _stopTimer = false;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AppWindowMonitor(IAppWindow appWindow)
        {
            if (appWindow == null)
            {
                throw new ArgumentNullException("appWindow", "Must specify a valid app window to monitor");
            }
            AppWindow = appWindow;
            // The first tick comes after one second, then one each second after that.
            _monitorWindowTimer = new Timer(MonitorWindow, null, MonitorWindowFrequencyInMilliseconds, MonitorWindowFrequencyInMilliseconds);
        }


        public void Dispose()
        {
            if (_monitorWindowTimer != null)
            {
                _stopTimer = true;
                _monitorWindowTimer.Dispose();
                _monitorWindowTimer = null;
            }
        }

        private void MonitorWindow(object data)
        {
            if (_stopTimer)
                return;

            try
            {
                if (!AppWindow.IsValid())
                {
                    // Runs on the timer thread and fires again on each later tick while the window
                    // stays invalid.
                    WindowClosed?.Invoke();
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                if (_monitorWindowTimer != null)
                {
                    _monitorWindowTimer.Dispose();
                    _monitorWindowTimer = null;
                }
            }
        }

    }
}
