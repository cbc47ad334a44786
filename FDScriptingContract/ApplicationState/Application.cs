using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    /// <summary>
    /// Indicates the app mode
    /// </summary>
    public enum AppMode
    {
        /// <summary>
        /// unknown = 0 is both the enum default and the fallback for unparsable Mode text.
        /// </summary>
        unknown,
        view,
        edit,
    }

    /// <summary>
    /// JSON deserialization object for a particular application state state component.
    /// NOTE: This class encapsulates the "status" object returned from the appstate/component REST API.
    /// </summary>
    [ComVisible(true)]
    public class Application
    {
        /// <summary>
        /// Indicates the current mode of the application.
        /// </summary>
        public AppMode AppMode
        {
            // This is derived from Mode on every read, so it always reflects the current Mode
            // string.
            get
            {
                // Parsing ignores case, so "Edit" reads as edit. Enum.TryParse also accepts
                // numeric text, so "2" reads as edit.
                if (Enum.TryParse(Mode, true, out AppMode appMode))
                {
                    return appMode;
                }

                // A null, empty or unrecognized Mode reads as unknown.
                return AppMode.unknown;
            }

            set
            {
                // This writes the lowercase member name, such as "view". Setting unknown stores
                // "unknown", which ContainsMeaningfulData counts as data.
                Mode = value.ToString();
            }
        }

        /// <summary>
        /// Mode is the stored value. Equals and Clone use it, not AppMode.
        /// </summary>
        public string Mode { get; set; } = null;
        public string Name { get; set; } = null;
        public string Version { get; set; } = null;
        public Dictionary<string, string> AdditionalProperties { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <returns>>Indicates if there are meaningful parameters in the instance</returns>
        public bool ContainsMeaningfulData()
        {
            return ContainsMeaningfulData(this);
        }

        /// <summary>
        /// Creates a copy of current instance
        /// </summary>
        /// <returns>The copied version.</returns>
        public Application Clone()
        {
            // Only Mode is copied, because AppMode is computed from it.
            var application = new Application();
            application.Mode = this.Mode;
            application.Name = this.Name;
            application.Version = this.Version;

            foreach (var additionalProperty in this.AdditionalProperties)
            {
                application.AdditionalProperties[additionalProperty.Key] = additionalProperty.Value;
            }

            return application;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            var application = obj as Application;
            if (application == null)
            {
                return false;
            }

            // This compares the raw Mode text, so "Edit" and "edit" differ even though both give
            // AppMode.edit.
            if (Mode != application.Mode)
            {
                return false;
            }

            if (Name != application.Name)
            {
                return false;
            }

            if (Version != application.Version)
            {
                return false;
            }

            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, application.AdditionalProperties);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Checks to see if there are meaningful parameters in the instance
        /// </summary>
        /// <param name="application"></param>
        /// <returns>Indicates if there are meaningful parameters in the instance</returns>
        public static bool ContainsMeaningfulData(Application application)
        {
            // A null application counts as having no data.
            if (application == null)
            {
                return false;
            }

            // Any non-empty Mode counts, even one that reads as AppMode.unknown.
            if (!string.IsNullOrEmpty(application.Mode))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(application.Name))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(application.Version))
            {
                return true;
            }

            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(application.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
