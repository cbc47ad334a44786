/*
 * A button that, when clicked, opens the address in Url with the Xamarin.Essentials launcher and
 * logs any failure instead of throwing. A null, empty or whitespace Url makes the click do
 * nothing.
 */
using System;
using System.Reflection;

using log4net;

using Xamarin.Essentials;

using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
  public class MinimizeButton : Button
  {
    #region Fields

    static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    string _url;

    #endregion // Fields

    #region Properties

    /// <summary>
    /// Url is a plain CLR property over _url, not a BindableProperty. It can be set in code or XAML
    /// but cannot be the target of a binding.
    /// </summary>
    public string Url
    {
      get { return _url; }
      set
      {
        _url = value;
        OnPropertyChanged(nameof(Url));
      }
    }

    #endregion // Properties

    #region Constructors

    public MinimizeButton()
    {
      this.Clicked += async (sender, e) =>
      {
        if (!string.IsNullOrWhiteSpace(Url))
        {
          try
          {
            // The Uri is built inside the try, so a malformed Url string is logged just like a
            // launch failure.
            await Launcher.OpenAsync(new System.Uri(Url));
          }
          catch (Exception exc)
          {
            _log.Error($"failed to open '{Url}'", exc);
          }
        }
      };
    }
    #endregion // Constructors
  }
}
