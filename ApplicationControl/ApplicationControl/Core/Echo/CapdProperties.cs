using System.Diagnostics;
using DesktopDictation.Config;

namespace ApplicationControl.Core.Echo
{
    [DebuggerDisplay("IsEnabled: {IsEnabled}  IsCapdOnly: {IsCapdOnly}  IsSilent: {IsSilent}")]
    public struct CapdProperties
    {
        public bool IsEnabled;
        public bool IsCapdOnly;
        public bool IsSilent;

        //These properties are the defaults for the Client Application Property Desktop (CAPD) while the user is
        //signed off.  This will usually be the case with Campus Roaming profiles while no one is logged in.
        public static CapdProperties SignedOffDefaults
        {
            get
            {
                CapdProperties properties = default(CapdProperties);
                properties.IsCapdOnly = AppSettings.Get(SettingKeys.CAPDOnly, false);

                return properties;
            }
        }
    }
}
