/*
 * A microphone-style button whose background image follows pointer state and whose foreground
 * image and background tint come from bindable properties. The constructor hooks four public
 * delegate fields. Entering or releasing shows the hover image, leaving shows the normal image,
 * and pressing shows the pressed image. The picture changes only when something invokes those
 * fields. RecordButtonImage and RecordButtonColor push new values straight into the ContentImage
 * and BackgroundImage elements through property-changed callbacks. Buttons holds image file names
 * as strings.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SelsaLia.Core.UI.Element
{
  public partial class MicButton : ContentView
  {
    public MicButton()
    {
      InitializeComponent();

      var tap = new PanGestureRecognizer();
      tap.PanUpdated += (sender, e) => { };
      GestureRecognizers.Add(tap);

      // The opacity is set once here; the source swaps below leave it unchanged.
      BackgroundImage.Opacity = 0.9;
      // The handlers are combined with += onto fields that start out null. Code that later assigns
      // these fields with = instead of += discards the image swap.
      MouseEntered += (sender, e) =>
      {
        BackgroundImage.Source = "RecordButton_Hover.png";
      };

      MouseLeaved += (sender, e) =>
      {
        BackgroundImage.Source = "RecordButton_Normal.png";
      };

      MouseDown += (sender, e) =>
      {
        BackgroundImage.Source = "RecordButton_Pressed.png";
      };

      MouseUp += (sender, e) =>
      {
        BackgroundImage.Source = "RecordButton_Hover.png";
      };
    }

    /// <summary>
    /// These are plain delegate fields, not events, so any code holding the button can invoke or
    /// overwrite them directly.
    /// </summary>
    public EventHandler MouseEntered;
    public EventHandler MouseLeaved;
    public EventHandler MouseDown;
    public EventHandler MouseUp;

    /// <summary>
    /// Runs SingleTapCommand with a null parameter, only when the command exists and
    /// CanExecute(null) returns true; the obj argument is not used.
    /// </summary>
    void HandleAction(object obj)
    {

      if (SingleTapCommand != null && SingleTapCommand.CanExecute(null))
      {
        SingleTapCommand.Execute(null);
      }

    }

    public ICommand SingleTapCommand
    {
      get { return (ICommand)GetValue(SingleTapCommandProperty); }
      set { SetValue(SingleTapCommandProperty, value); }
    }

    /// <summary>
    /// No default value is given, so SingleTapCommand is null until something sets it.
    /// </summary>
    public static readonly BindableProperty SingleTapCommandProperty = BindableProperty.Create(
                                                                                                              propertyName: "SingleTapCommand",
                                                                                                              returnType: typeof(ICommand),
                                                                                                              declaringType: typeof(MicButton),
                                                                                                              defaultBindingMode: BindingMode.OneWay);

    public string RecordButtonImage
    {
      get { return (string)GetValue(RecordButtonImageProperty); }
      set { SetValue(RecordButtonImageProperty, value); }
    }

    public static readonly BindableProperty RecordButtonImageProperty =
      BindableProperty.Create(
                                    propertyName: "RecordButtonImage",
                                    returnType: typeof(string),
                                    declaringType: typeof(MicButton),
                                    defaultBindingMode: BindingMode.OneWay,
                                    propertyChanged: RecordButtonImageChanged);

    /// <summary>
    /// A string value is loaded as a file name through ImageSource.FromFile. A null or non-string
    /// value leaves the current ContentImage source as it was.
    /// </summary>
    static void RecordButtonImageChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var micButton = bindable as MicButton;
      var key = newValue as string;
      if (micButton != null && key != null)
      {
        micButton.ContentImage.Source = ImageSource.FromFile(key);
      }
    }

    public Color RecordButtonColor
    {
      get { return (Color)GetValue(RecordButtonColorProperty); }
      set { SetValue(RecordButtonColorProperty, value); }
    }

    public static readonly BindableProperty RecordButtonColorProperty =
      BindableProperty.Create(
                                    propertyName: "RecordButtonColor",
                                    returnType: typeof(Color),
                                    declaringType: typeof(MicButton),
                                    defaultValue: Color.Transparent,
                                    defaultBindingMode: BindingMode.OneWay,
                                    propertyChanged: RecordButtonColorChanged);

    /// <summary>
    /// The colour tints BackgroundImage, the same element whose source the pointer handlers swap;
    /// ContentImage is untouched.
    /// </summary>
    static void RecordButtonColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
      var micButton = bindable as MicButton;
      var value = (Color)newValue;
      if (micButton != null)
      {
        micButton.BackgroundImage.TintColor = value;
      }
    }

    /// <summary>
    /// Public, writable static fields naming black and white image variants for mic, phone, mobile
    /// and sleeping.
    /// </summary>
    public static class Buttons
    {
      public static string Device_Mic_Black = "Device_Mic_Black.png";
      public static string Device_Mic_White = "Device_Mic_White.png";
      public static string Device_Phone_Black = "Device_Phone_Black.png";
      public static string Device_Phone_White = "Device_Phone_White.png";
      public static string Device_Mobile_Black = "Device_Mobile_Black.png";
      public static string Device_Mobile_White = "Device_Mobile_White.png";
      public static string Device_Sleeping_Black = "Device_Sleeping_Black.png";
      public static string Device_Sleeping_White = "Device_Sleeping_White.png";
    }
  }
}
