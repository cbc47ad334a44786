/*
 * String keys under which macro fields are written and read, grouped into macro settings,
 * application details with an Application. prefix, availability flags, order, and variable fields.
 * Each value is const, so at compile time it is copied into every assembly that uses it. Changing
 * a value means rebuilding those assemblies, and data already saved under the old key would no
 * longer match it.
 */
using System;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// Used for macro serialization
    /// </summary>
    public static class MacroSerializationConstants
    {
        // Macro
        public const string Guid = "Guid";
        public const string ClassFullName = "ClassFullName";
        public const string AssemblyFullName = "AssemblyFullName";
        public const string DisplayForm = "DisplayForm";
        public const string SpokenForm = "SpokenForm";
        public const string DataSets = "DataSets";
        public const string DoNotRequirePauses = "DoNotRequirePauses";
        public const string RemoteExecutionEnabled = "RemoteExecutionEnabled";
        public const string Action = "Action";
        public const string ForegroundWindowName = "ForegroundWindowName";
        public const string AdditionalWindowNames = "AdditionalWindowNames";
        /// <summary>
        /// WindowNames is a key of its own, separate from ForegroundWindowName and
        /// AdditionalWindowNames, so each is stored as a separate entry.
        /// </summary>
        public const string WindowNames = "WindowNames";
        public const string Applications = "Applications";
        public const string ApplicationsBlacklist = "ApplicationsBlacklist";
        public const string Grammar = "Grammar";
        public const string Macros = "Macros";

        /// <summary>
        /// The dotted names keep application fields apart from top-level macro keys such as
        /// Applications.
        /// </summary>
        public const string ApplicationId = "Application.Id";
        public const string ApplicationDisplayText = "Application.DisplayText";
        public const string ApplicationProcessNames = "Application.ProcessNames";
        public const string ApplicationWindowTitles = "Application.WindowTitles";
        public const string ApplicationIsMobile = "Application.IsMobile";

        public const string AvailableOnMobile = "AvailableOnMobile";
        public const string AvailableOnMobileWasMigrated = "AvailableOnMobileWasMigrated";
        public const string AvailableWithGroup = "AvailableWithGroup";
        public const string IsHidden = "IsHidden";

        public const string Order = "Order";


        ////////////////////
        // Variables
        public const string ParameterName = "ParameterName";
        public const string ParameterValue = "ParameterValue";
        public const string Description = "Description";
        public const string Variables = "Variables";
    }
}
