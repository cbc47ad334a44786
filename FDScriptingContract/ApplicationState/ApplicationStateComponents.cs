using System;

namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// Contains data indicating which application state components to consider when evaluating ID block conditions.
    /// NOTE: The values listed in this enum must correspond with the values listed in the ApplicationStateComponent enum in the AppTypeLib.
    //        If these enums aren't in sync, then there will be a spate of conversion errors at run time.
    // IMPORTANT: When changing the values in this enum, remember to make additional changes in ApplicationState.ts and ApplicationStateComponent.ts.
    /// </summary>
    [Flags]
    public enum ApplicationStateComponents
    {
        /// <summary>
        /// Each member is its own bit so components can be combined. For example, Patient | User =
        /// 5. None = 0 means that no component is considered.
        /// </summary>
        None = 0,
        /// <summary>
        /// Indicates that the patient component should be considered
        /// </summary>
        Patient = 1,

        /// <summary>
        /// Indicates that the document component should be considered
        /// </summary>
        Document = 2,

        /// <summary>
        /// Indicates that the user component should be considered
        /// </summary>
        User = 4,

        /// <summary>
        /// Indicates that the physician component should be considered
        /// </summary>
        Physician = 8,

        /// <summary>
        /// Indicates that the application component should be considered
        /// </summary>
        Application = 16,

        /// <summary>
        /// Indicates that the app schema component should be considered
        /// </summary>
        AppSchema = 32,

        /// <summary>
        /// Indicates that the root additional properties component should be considered.
        /// </summary>
        RootAdditionalProperties = 64,

        /// <summary>
        /// Indicates that all application state components should be considered
        /// </summary>
        All = Patient | Document | User | Physician | Application | AppSchema | RootAdditionalProperties,

        // The names the application-state change manager uses for the same components.
        PatientState = Patient,
        UserState = User,
        PhysicianState = Physician,
        TargetApplication = Application,
        AppStructure = AppSchema,
        AdditionalProperties = RootAdditionalProperties,
    };
}
