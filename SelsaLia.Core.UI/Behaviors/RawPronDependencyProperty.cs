/*
 * Renders a raw pronunciation string into a label's text whenever the attached RawPron property
 * changes. Blank input shows a localized not-available message; otherwise PronPrettyPrinter splits
 * the pronunciation into segments, which are joined with "-" separators.
 */
using System.Text;
using SelsaLia.Core.Dictionary;

using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class RawPronDependencyProperty
    {
        /// <summary>
        /// Resolved once when the type is initialized and reused for every label.
        /// </summary>
        private static readonly string NotAvailable = Localization.Get("Dictionary.Edit.Pron.Error.PrettyPrintFail");

        public static readonly BindableProperty RawPronProperty = BindableProperty.CreateAttached("RawPron",
            typeof(string), typeof(RawPronDependencyProperty), "", propertyChanged: OnPropertyChanged);

        static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            Label textBlock = bindable as Label;
            if (textBlock == null)
            {
                return;
            }

            string pron = newValue as string;
            StringBuilder prontext = new StringBuilder();
            if (string.IsNullOrWhiteSpace(pron))
            {
                prontext.Clear();
                prontext.Append(NotAvailable);
                textBlock.Text = prontext.ToString();
                return;
            }

            string[] prettyPronArray = PronPrettyPrinter.PrettyPrint(pron);
            prontext.Clear();
            // The first segment gets no separator before it.
            prontext.Append(prettyPronArray[0]);
            // Tracks whether the previous segment was plain text, so plain segments are joined
            // with "-" and a segment right after a "‰" marker gets no second separator.
            bool first = true;
            for (int i = 1; i < prettyPronArray.Length; ++i)
            {
                // The "‰" marker becomes a spaced separator. For example, segments "a", "b", "‰",
                // "c" produce "a-b - c".
                if (prettyPronArray[i] == "‰")
                {
                    prontext.Append(" ");
                    prontext.Append(createCircle(textBlock));
                    prontext.Append(" ");
                    first = false;
                }
                else
                {
                    if (first)
                    {
                        prontext.Append(createCircle(textBlock));
                    }

                    first = true;
                    prontext.Append(prettyPronArray[i]);
                }
            }

            textBlock.Text = prontext.ToString();
        }

        /// <summary>
        /// Ignores its argument and always returns "-".
        /// </summary>
        static string createCircle(BindableObject textBlock)
        {
            return "-";
        }

        public static void SetRawPron(BindableObject element, string value)
        {
            element.SetValue(RawPronProperty, value);
        }

        public static string GetRawPron(BindableObject element)
        {
            return (string)element.GetValue(RawPronProperty);
        }
    }
}
