// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the application delegate of Xamarin.Forms
// applications, written from its callers.
using System;
using System.ComponentModel;
using AppKit;
using Foundation;

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>
    /// Runs a Xamarin.Forms Application in the window the subclass gives as MainWindow: LoadApplication
    /// hosts the application's MainPage there (again whenever MainPage changes), DidFinishLaunching
    /// shows the window and starts the application, and the application sleeps and resumes as the
    /// host application resigns and becomes active.
    /// </summary>
    public abstract class FormsApplicationDelegate : NSApplicationDelegate
    {
        Application application;

        protected FormsApplicationDelegate()
        {
        }

        public abstract NSWindow MainWindow { get; }

        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            if (this.application != null)
                this.application.PropertyChanged -= OnApplicationPropertyChanged;
            Application.SetCurrentApplication(application);
            this.application = application;
            application.PropertyChanged += OnApplicationPropertyChanged;
            UpdateMainPage();
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                UpdateMainPage();
        }

        /// <summary>Makes the MainPage's view the content of the main window.</summary>
        void UpdateMainPage()
        {
            var window = MainWindow;
            var page = application?.MainPage;
            if (window == null || page == null)
                return;
            if (Platform.GetRenderer(page)?.ViewController is NSViewController current && window.ContentViewController == current)
                return;
            window.ContentViewController = page.CreateViewController();
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            if (MainWindow == null)
                throw new InvalidOperationException("A FormsApplicationDelegate needs a MainWindow.");
            UpdateMainPage();
            MainWindow.MakeKeyAndOrderFront(NSApplication.SharedApplication);
            application?.SendStart();
        }

        public override void DidBecomeActive(NSNotification notification) => application?.SendResume();

        public override void DidResignActive(NSNotification notification) => application?.SendSleep();
    }
}
