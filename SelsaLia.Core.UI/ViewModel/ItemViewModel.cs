/*
 * Plain holder of two settable strings, Num and Text.
 */
namespace SelsaLia.Core.UI.ViewModel
{
    public class ItemViewModel
    {
        public string Num { get; set; }
        public string Text { get; set; }
    }
}
