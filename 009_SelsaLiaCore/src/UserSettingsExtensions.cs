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
    }
}
