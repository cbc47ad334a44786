/*
 * Code-behind for a content view that has no logic of its own beyond loading its XAML content
 * through InitializeComponent.
 */
using System.Collections.Generic;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.Extensions;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Repository;
using log4net;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages.Dictionary.RecordPron
{
    /// <summary>
    ///     Interaction logic for RecordPronControl.xaml
    /// </summary>
    public partial class RecordPronControl : ContentView
    {
        public RecordPronControl()
        {
            InitializeComponent();
        }
    }
}
