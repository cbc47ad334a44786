using System.Threading;
using AppKit;
using ApplicationControl.Core;
using Xamarin.Forms;

namespace SelsaLia.Tests
{
    /// <summary>
    /// The UI as the host starts it: the host stand-in, a main UI thread (unless a test already
    /// marked one) and Xamarin.Forms on the stand-in's platform.
    /// </summary>
    public static class UiHost
    {
        public static void Start()
        {
            lock (typeof(UiHost))
            {
                if (!UiThreadUtil.IsMainUiThreadSet())
                {
                    var main = new Thread(() => { NSApplication.Init(); UiThreadUtil.SetMainUiThread(); });
                    main.Start();
                    main.Join();
                }
                Forms.Init();
            }
        }
    }
}
