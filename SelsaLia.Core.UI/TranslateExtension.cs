/*
 * XAML markup extension that returns Localization.Get(Text). It returns Text itself when that
 * lookup gives null, and an empty string when Text is null.
 */
using System;
using ResourceManagement;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            string ret = Localization.Get(Text);
            return ret == null ? Text : ret;
        }
    }
}
