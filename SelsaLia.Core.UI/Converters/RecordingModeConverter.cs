/*
 * Turns a recording map action into localized text naming its recording group. It gives either the
 * plain label or, when the parameter is the string "description", a longer watermark text.
 * Anything that is not a MapActionRecording gives an empty string rather than null.
 */
using System;
using System.Globalization;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Recording;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
    public class RecordingModeConverter : IValueConverter
    {
        public RecordingModeConverter()
        {
        }

        #region IValueConverter implementation

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            var recordingAction = value as MapActionRecording;

            if (value == null || recordingAction == null)
                return string.Empty;

            // Only the exact string "description" selects watermark keys; any other parameter,
            // including null, selects the short label keys.
            if (parameter is string && (string)parameter == "description")
            {
                switch (recordingAction.RecordingGroup)
                {
                    case RecordingGroup.All:
                        return Localization.Get("ButtonMapping.RecGroup.All.Watermark");
                    case RecordingGroup.CommandOnly:
                        return Localization.Get("ButtonMapping.RecGroup.CommandOnly.Watermark");
                    case RecordingGroup.DictationOnly:
                        return Localization.Get("ButtonMapping.RecGroup.DictationOnly.Watermark");
                }
            }
            else
            {
                switch (recordingAction.RecordingGroup)
                {
                    case RecordingGroup.All:
                        return Localization.Get("ButtonMapping.RecGroup.All");
                    case RecordingGroup.CommandOnly:
                        return Localization.Get("ButtonMapping.RecGroup.CommandOnly");
                    case RecordingGroup.DictationOnly:
                        return Localization.Get("ButtonMapping.RecGroup.DictationOnly");
                }
            }

            // Reached when the RecordingGroup value has no case in the switch that ran, so an
            // unhandled enum member shows as blank text.
            return string.Empty;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
