/*
 * Models a named group of macros that uses the same availability filters as a single macro, with
 * lookup by name, layering and cloning. ShadowMacroLayers merges parent and child group lists by
 * DisplayForm. For groups present in both, it hands their macro lists to Macro.ShadowMacroLayers
 * so child macros hide parent macros. CloneShallow gives a copy its own lists holding the same
 * elements, and CloneDeep also clones macros and applications. Equality first checks the group's
 * own properties through PropertiesAreEqual, then compares the macro lists in order with
 * Macro.IsEqualTo.
 */
using FDScriptingContract;
using ApplicationInterfaceLib.Core.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class MacroGroup : IEquatable<MacroGroup>
    {
        /// <summary>
        /// Raw spoken form. CloneShallow copies it unchanged, whereas the SpokenForm getter
        /// replaces null or empty with DisplayForm.
        /// </summary>
        protected string _spokenForm;

        /// <summary>
        /// Unlike in Macro, WindowNames starts as an empty list here, so a new group has no window
        /// filter and IsAlwaysEnabled returns true.
        /// </summary>
        public List<string> WindowNames { get; set; } = new List<string>();

        public virtual string DisplayForm { get; set; }

        public string SpokenForm
        {
            get
            {
                // if spoken form is empty or null (happens in case something goes wrong with builtin commands), just return the display form
                if (String.IsNullOrEmpty(this._spokenForm))
                {
                    return this.DisplayForm;
                }
                return this._spokenForm;
            }
            set
            {
                this._spokenForm = value;
            }
        }

        /// <summary>
        /// Applies the same rule as Macro.AvailableOnMobile. An unfiltered group is available, and
        /// otherwise it needs a mobile application in Applications and none in
        /// ApplicationsBlacklist.
        /// </summary>
        public bool AvailableOnMobile
        {
            get
            {
                if (IsAlwaysEnabled)
                {
                    return true;
                }
                bool isBlockedOnMobile = ApplicationsBlacklist != null && ApplicationsBlacklist.Any(a => a.IsMobile);
                bool isAllowedOnMobile = (Applications != null && Applications.Any(a => a.IsMobile));

                return (!isBlockedOnMobile && isAllowedOnMobile);
            }
        }

        public bool AvailableOnMobileWasMigrated { get; set; }

        public bool TemporayDesiralizationForAvailableOnMobile { get; set; }

        public List<MacroApplication> Applications { get; set; } = new List<MacroApplication>();
        public List<MacroApplication> ApplicationsBlacklist { get; set; } = new List<MacroApplication>();
        public bool IsAlwaysEnabled
        {
            get
            {
                bool hasNoWindowNames = WindowNames == null || !WindowNames.Any();
                bool hasNoApplications = Applications == null || !Applications.Any();
                bool hasNoApplicationBlacklist = ApplicationsBlacklist == null || !ApplicationsBlacklist.Any();

                return hasNoWindowNames && hasNoApplications && hasNoApplicationBlacklist;
            }
        }

        public string InheritedFrom { get; set; }
        public bool IsInherited
        {
            get
            {
                return !String.IsNullOrEmpty(this.InheritedFrom);
            }
        }

        // Serialization state 
        public bool DeserializationFailed
        {
            get
            {
                return this.FailingJson != null;
            }
        }

        public ArrayList FailingJson { get; set; }

        public List<Macro> Macros { get; set; } = new List<Macro>();

        public MacroGroup() { }

        /// <summary>
        /// Copies the source's public fields and any writable properties declared directly on
        /// MacroGroup. Lists are shared by reference, and a DisplayForm overridden in a subclass is
        /// skipped because its DeclaringType differs. SpokenForm is copied through its getter, so
        /// an empty spoken form arrives as the DisplayForm text.
        /// </summary>
        public MacroGroup(MacroGroup macro)
        {
            Type myType = macro.GetType();

            foreach (var field in myType.GetFields())
            {
                field.SetValue(this, field.GetValue(macro));
            }

            var properties = myType.GetProperties();

            foreach (var prop in properties)
            {
                // We only allow to clone properties that are public, writable, and defined in our macro

                if (prop.CanWrite &&
                   prop.DeclaringType == typeof(MacroGroup))
                {
                    prop.SetValue(this, prop.GetValue(macro));
                }
            }
        }

        public override string ToString()
        {
            return this.DisplayForm;
        }

        /// <summary>
        /// Writes one DisplayForm per line, each followed by a newline; a group with no macros
        /// yields an empty string.
        /// </summary>
        public string ExtractMacroNames()
        {

            StringBuilder macroText = new StringBuilder();
            foreach (var macro in this.Macros)
            {
                macroText.AppendLine(macro.DisplayForm);
            }
            return macroText.ToString();
        }

        public bool ContainsMacro(string macroName)
        {
            return GetMacros(macroName).Any();
        }

        public Macro GetMacro(string macroName)
        {
            // Returns the first match in list order, or null when there is none.
            return GetMacros(macroName)?.FirstOrDefault();
        }

        /// <summary>
        /// Matching trims both names and ignores case under the invariant culture, so " Open Mail "
        /// finds "open mail". The result is null when Macros is null.
        /// </summary>
        public List<Macro> GetMacros(string macroName)
        {
            return Macros?.Where(m => m.DisplayForm.Trim().Equals(macroName.Trim(), StringComparison.InvariantCultureIgnoreCase))?.ToList();
        }

        /// <summary>
        /// Example: parent [G{A,B}, H] and child [G{B'}] give [G{B',A}, H]. The merged G takes its
        /// InheritedFrom from the parent group and everything else from the child group. Group
        /// names match exactly and case-sensitively, and a null DisplayForm cannot be used as a
        /// dictionary key.
        /// </summary>
        public static List<MacroGroup> ShadowMacroLayers(List<MacroGroup> parentLayer, List<MacroGroup> childLayer)
        {
            var resultLayer = new List<MacroGroup>();

            resultLayer.Capacity = parentLayer.Count + childLayer.Count;
            resultLayer.InsertRange(0, childLayer);

            Dictionary<string, int> macroGroupIndex = new Dictionary<string, int>();

            // Records the index of the first child group for each name; later child groups with
            // the same name are kept but never receive merged macros.
            for (int i = 0, l = resultLayer.Count; i != l; ++i)
            {
                if (!macroGroupIndex.ContainsKey(resultLayer[i].DisplayForm))
                {
                    macroGroupIndex.Add(resultLayer[i].DisplayForm, i);
                }
            }

            foreach (MacroGroup item in parentLayer)
            {
                if (!macroGroupIndex.ContainsKey(item.DisplayForm))
                {
                    resultLayer.Add(item);
                }
                else
                {
                    // Reads the current entry at that index, so a second parent group with the
                    // same name merges onto the result of the first merge.
                    var resultLayeredGroupIndex = macroGroupIndex[item.DisplayForm];
                    var resultLayeredGroup = resultLayer[resultLayeredGroupIndex];

                    // Works on a copy so the group object inside the caller's child list is not
                    // changed by the merge.
                    var resultLayeredGroupCopy = resultLayeredGroup.CloneShallow();

                    resultLayeredGroupCopy.Macros = Macro.ShadowMacroLayers(item.Macros, resultLayeredGroup.Macros);
                    resultLayeredGroupCopy.InheritedFrom = item.InheritedFrom;

                    resultLayer[resultLayeredGroupIndex] = resultLayeredGroupCopy;
                }
            }
            return resultLayer;
        }

        public MacroGroup CloneShallow()
        {
            // Only the listed members are copied. Lists become new lists with shared elements,
            // FailingJson is shared, and the two mobile migration flags keep their defaults.
            return new MacroGroup()
            {
                DisplayForm = this.DisplayForm,
                SpokenForm = this._spokenForm,
                Macros = this.Macros?.ToList(),
                Applications = this.Applications?.ToList(),
                ApplicationsBlacklist = this.ApplicationsBlacklist?.ToList(),
                WindowNames = this.WindowNames?.ToList(),
                InheritedFrom = this.InheritedFrom,
                FailingJson = this.FailingJson
            };
        }

        public MacroGroup CloneDeep()
        {
            MacroGroup copy = CloneShallow();

            // Each macro is deep-cloned and each application in both filter lists is cloned.
            // WindowNames keeps the shallow list copy, which is enough for immutable strings.
            copy.Macros = this.Macros?.Select(m => m.CloneDeep()).Cast<Macro>().ToList();
            copy.Applications = this.Applications?.Select(app => app.Clone()).ToList();
            copy.ApplicationsBlacklist = this.ApplicationsBlacklist?.Select(app => app.Clone()).ToList();

            return copy;
        }

        public bool Equals(MacroGroup macroGroup)
        {
            if (macroGroup == null)
            {
                return false;
            }

            if (!this.PropertiesAreEqual(macroGroup))
            {
                return false;
            }

            // Both macro lists are copied before comparison, so the same-instance shortcut in
            // Macro.IsEqualTo never applies and every pair is compared.
            var result = Macro.IsEqualTo(macroGroup.Macros.Cast<Macro>().ToList(), this.Macros.Cast<Macro>().ToList());
            return result; 
        }

        public bool PropertiesAreEqual(MacroGroup macroGroup)
        {
            // Each list matches when both are the same reference or both are non-null and
            // element-equal, so a null list and an empty list differ. IsAlwaysEnabled and
            // AvailableOnMobile are derived values that are compared as well.
            var result =
                macroGroup.DisplayForm == DisplayForm &&
                (macroGroup.WindowNames == WindowNames || (macroGroup.WindowNames != null && WindowNames != null && macroGroup.WindowNames.IsEqualTo(WindowNames))) &&
                (macroGroup.Applications == Applications || (macroGroup.Applications != null && Applications != null && macroGroup.Applications.IsEqualTo(Applications))) &&
                (macroGroup.ApplicationsBlacklist == ApplicationsBlacklist || ( macroGroup.ApplicationsBlacklist != null && ApplicationsBlacklist != null && macroGroup.ApplicationsBlacklist.IsEqualTo(ApplicationsBlacklist))) &&
                macroGroup.InheritedFrom == InheritedFrom &&
                macroGroup.IsAlwaysEnabled == IsAlwaysEnabled &&
                macroGroup.IsInherited == IsInherited &&
                macroGroup.AvailableOnMobile == AvailableOnMobile &&
                macroGroup.SpokenForm == SpokenForm;


            return result;
        }

        /// <summary>
        /// Gives the same result as IsEqualTo, without the shortcut for two references to the same
        /// list; groups are compared pairwise in order.
        /// </summary>
        public static bool IsSameContent(List<MacroGroup> a, List<MacroGroup> b)
        {
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            if (a.Count != b.Count)
            {
                return false;
            }

            for (var i = 0; i < a.Count; i++)
            {
                if (!a[i].Equals(b[i]))
                {
                    return false;
                }
            }

            return true;
        }


        public static bool IsEqualTo(List<MacroGroup> firstList, List<MacroGroup> secondList)
        {

            if (firstList == null)
            {
                return secondList == null;
            }

            if (secondList == null)
            {
                return false;
            }

            if (firstList == secondList)
            {
                return true;
            }

            if (firstList.Count != secondList.Count)
            {
                return false;
            }

            for (var i = 0; i < firstList.Count; i++)
            {
                if (!firstList[i].Equals(secondList[i]))
                {
                    return false;
                }
            }

            return true;
        }

    }
}
