/*
 * Describes an application that can be attached to a macro or group as an availability filter: its
 * identifier, display text, process names, window titles and whether it counts as mobile. It also
 * carries the deserialization failure state.
 */
using System.Collections;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class MacroApplication
    {
        public string Id { get; set; }

        public string DisplayText { get; set; }

        public string[] ProcessNames { get; set; }

        public string[] WindowTitles { get; set; }

        public bool IsMobile { get; set; }

        // Serialization state 
        public bool DeserializationFailed
        {
            get
            {
                // Any non-null FailingJson marks a failed deserialization, even when the list is
                // empty.
                return FailingJson != null;
            }
        }

        public ArrayList FailingJson { get; set; }

        public MacroApplication Clone()
        {
            MacroApplication clonedApplication = new MacroApplication();

            clonedApplication.Id = this.Id;
            clonedApplication.DisplayText = this.DisplayText;
            // FailingJson is shared with the source, not copied.
            clonedApplication.FailingJson = this.FailingJson;
            clonedApplication.IsMobile = this.IsMobile;

            // Arrays are copied only when they have entries, so an empty WindowTitles or
            // ProcessNames array in the source becomes null in the clone. The array copy is
            // shallow, but its strings are immutable.
            if (this.WindowTitles != null && this.WindowTitles.Length > 0)
            {
                clonedApplication.WindowTitles = this.WindowTitles.Clone() as string[];
            }

            if (this.ProcessNames != null && this.ProcessNames.Length > 0)
            {
                clonedApplication.ProcessNames = this.ProcessNames.Clone() as string[];
            }

            return clonedApplication;
        }
    }

}
