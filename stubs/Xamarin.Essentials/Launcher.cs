// Stand-in for Xamarin.Essentials' Launcher on macOS, written from its callers (help and the
// minimize button's link): the address goes to the workspace, which opens it in the user's browser.
using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>Hands the address to NSWorkspace.</summary>
        public static Task OpenAsync(Uri uri)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(uri.AbsoluteUri));
            return Task.CompletedTask;
        }
    }
}
