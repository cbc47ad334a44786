/*
 * Defines a Xamarin.Forms view that holds only bindable state for an audio level meter: a float
 * Rate, an int ControlWidth, three bool flags (NearLeft, NearRight, NearBottom) and a FillColor.
 * The class itself has no drawing or layout code, so whatever renders the meter has to read these
 * values. Each CLR property only reads and writes its BindableProperty, so bindings, styles and
 * direct assignments all go through the same store. Every property defaults to OneWay binding, so
 * values flow from the binding source into the view and not back.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class AudioLevelMeter : View
    {
        /// <summary>
        /// Rate is registered as float with default 0f. The getter unboxes straight to float, so
        /// the stored value must really be a float, not an int or a double. No range is enforced
        /// here.
        /// </summary>
        public static readonly BindableProperty RateProperty = BindableProperty.Create(nameof(Rate), typeof(float),
                                                                   typeof(AudioLevelMeter),
                                                                   0f,
                                                                   defaultBindingMode: BindingMode.OneWay);

        public float Rate
        {
            get => (float)GetValue(RateProperty);
            set => SetValue(RateProperty, value);
        }

        /// <summary>
        /// ControlWidth defaults to 0. The getter casts straight to int, so the registered type and
        /// the cast have to stay in step.
        /// </summary>
        public static readonly BindableProperty ControlWidthProperty = BindableProperty.Create(nameof(ControlWidth), typeof(int),
                                                                   typeof(AudioLevelMeter),
                                                                   0,
                                                                   defaultBindingMode: BindingMode.OneWay);

        public int ControlWidth
        {
            get => (int)GetValue(ControlWidthProperty);
            set => SetValue(ControlWidthProperty, value);
        }

        /// <summary>
        /// NearLeft, NearRight and NearBottom each default to false. Nothing in this class reads
        /// them, so any meaning they have comes from the code that consumes the view.
        /// </summary>
        public static readonly BindableProperty NearLeftProperty = BindableProperty.Create(nameof(NearLeft), typeof(bool),
                                                                   typeof(AudioLevelMeter),
                                                                   false,
                                                                   defaultBindingMode: BindingMode.OneWay);

        public bool NearLeft
        {
            get => (bool)GetValue(NearLeftProperty);
            set => SetValue(NearLeftProperty, value);
        }

        public static readonly BindableProperty NearRightProperty = BindableProperty.Create(nameof(NearRight), typeof(bool),
                                                                   typeof(AudioLevelMeter),
                                                                   false,
                                                                   defaultBindingMode: BindingMode.OneWay);

        public bool NearRight
        {
            get => (bool)GetValue(NearRightProperty);
            set => SetValue(NearRightProperty, value);
        }

        public static readonly BindableProperty NearBottomProperty = BindableProperty.Create(nameof(NearBottom), typeof(bool),
                                                                   typeof(AudioLevelMeter),
                                                                   false,
                                                                   defaultBindingMode: BindingMode.OneWay);

        public bool NearBottom
        {
            get => (bool)GetValue(NearBottomProperty);
            set => SetValue(NearBottomProperty, value);
        }

        /// <summary>
        /// FillColor defaults to an RGB green built from byte components 116, 210 and 103.
        /// Color.FromRgb scales each component to the 0–1 range by dividing by 255.
        /// </summary>
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color),
                                                                   typeof(AudioLevelMeter),
                                                                   Color.FromRgb(116, 210, 103),
                                                                   defaultBindingMode: BindingMode.OneWay);

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }
    }
}
