/*
 * A view that holds only a checked flag as a bindable property; the class itself declares no
 * layout, drawing or input handling.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
  public class RadioButton : View
  {
    #region Properties

    public bool IsChecked
    {
      get { return (bool)GetValue(IsCheckedProperty); }
      set
      {
        SetValue(IsCheckedProperty, value);
        OnPropertyChanged(nameof(IsChecked));
      }
    }
    #endregion // Properties

    #region Fields

    /// <summary>
    /// The property is TwoWay by default and defaults to false. So a change made on the control
    /// side is written back to a bound source even when the binding sets no Mode.
    /// </summary>
    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
                                                                                            nameof(IsChecked),
                                                                                            typeof(bool),
                                                                                            typeof(RadioButton),
                                                                                            defaultValue: default(bool),
                                                                                            defaultBindingMode: BindingMode.TwoWay);
    #endregion // Fields
  }
}
