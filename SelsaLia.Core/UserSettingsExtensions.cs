using System.Collections.Generic;
using System.Globalization;
using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core
{
    public static class UserSettingsExtensions
    {
        /// <summary>
        /// The settings merged with their parents' (group, account) by the user manager, as name
        /// and text value. Int and float properties are given in invariant culture.
        /// </summary>
        public static Dictionary<string, string> GetEffectiveSettings(this IUserSettings settings, IUserManager userManager)
        {
            var result = new Dictionary<string, string>();
            using (IUserSettings effective = userManager.getEffectiveSettings2(settings))
            {
                foreach (string name in effective.propertyNames)
                {
                    if (effective.hasProperty(name))
                    {
                        result[name] = effective.getProperty(name);
                    }
                    else if (effective.hasIntProperty(name))
                    {
                        result[name] = effective.getIntProperty(name).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (effective.hasFloatProperty(name))
                    {
                        result[name] = effective.getFloatProperty(name).ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The int property, or defaultValue when the settings hold none under that name.
        /// </summary>
        public static int getIntProperty(this IUserSettings settings, string propName, int defaultValue)
        {
            return settings.hasIntProperty(propName) ? settings.getIntProperty(propName) : defaultValue;
        }

        /// <summary>
        /// Long values are stored as text properties; defaultValue when there is none or it is not a number.
        /// </summary>
        public static long getLongProperty(this IUserSettings settings, string propName, long defaultValue)
        {
            long value;
            return settings.hasProperty(propName) && long.TryParse(settings.getProperty(propName), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
