/*
 * Models one voice macro: its display and spoken forms, the action it runs, and the application,
 * window and blacklist filters that decide where it is available. Availability is computed rather
 * than stored. IsAlwaysEnabled holds when no filter is set, and AvailableOnMobile follows from it
 * and from the IsMobile flags of the listed applications. Copies come from a reflection-based copy
 * constructor; CloneShallow builds on it by giving the clone its own list objects, and CloneDeep
 * also clones the action, the applications and the variables. ShadowMacroLayers merges two macro
 * lists so that child entries hide parent entries with the same DisplayForm.
 */
using ApplicationInterfaceLib.Core.DataSets;
using ApplicationInterfaceLib.Core.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class Macro : IMacro, IEquatable<Macro>
    {
        // Explicit definition of macro properties of macros for parsing
        public Guid MacroID { get; set; }

        /// <summary>
        /// Raw spoken form. Reads go through SpokenForm, which replaces a null or empty value with
        /// DisplayForm.
        /// </summary>
        private string _spokenForm;

        public string DisplayForm { get; set; }

        public string Description { get; set; }

        public bool HasGrammarError { get; set; }

        public bool IsHidden { get; set; }

        public bool RemoteExecutionEnabled { get; set; }

        public string Grammar { get; set; }

        public IMacroAction Action { get; set; }

        public string InheritedFrom { get; set; }

        public bool IsInherited
        {
            get
            {
                return !String.IsNullOrEmpty(InheritedFrom);
            }
        }

        /// <summary>
        /// Example: with no filters at all the result is true. With Applications holding one mobile
        /// app and an empty blacklist, it is true. If the blacklist also holds any mobile app, it
        /// is false. Window names alone, with no mobile application listed, give false.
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

        /// <summary>
        /// Defaults to true for new macros; the copy constructor overwrites it with the source's
        /// value.
        /// </summary>
        public bool AvailabilityFromGroup { get; set; } = true;

        public List<MacroApplication> Applications { get; set; } = new List<MacroApplication>();

        public List<MacroApplication> ApplicationsBlacklist { get; set; } = new List<MacroApplication>();

        public List<string> WindowNames { get; set; }

        /// <summary>
        /// True only when window names, applications and blacklist are each null or empty; one
        /// entry in any of them makes the macro filtered.
        /// </summary>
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

        //Serialization state information (containing in a list of all the objects that couldnt be deserialized)

        public bool DeserializationFailed
        {
            get
            {
                // Any non-null FailingJson counts as a failure, even an empty ArrayList.
                return FailingJson != null;
            }
        }

        public ArrayList FailingJson { get; set; }

        public List<DataSet> DataSetsUsed { get; set; } = new List<DataSet>();

        public Dictionary<string, string> Variables { get; set; } = new Dictionary<string, string>();

        public virtual bool DoNotRequirePauses { get; set; } 
        //False by default - pauses are required by default. Setting this to true will disable the requirement.

        public string SpokenForm
        {
            get
            {
                // if spoken form is empty or null (happens in case something goes wrong with builtin commands), just return the display form
                if (string.IsNullOrEmpty(this._spokenForm))
                {
                    return this.DisplayForm;
                }
                return this._spokenForm;
            }
            set
            {
                _spokenForm = value;
            }
        }

        #region constructor
        public Macro() 
        {
            this.MacroID = Guid.NewGuid();
        }

        public Macro(Guid macroId)
        {
            this.MacroID = macroId;
        }

        /// <summary>
        /// Shallow copy each field from the
        /// input macro (if its writable) to this
        /// macro. Used for extending macros
        /// </summary>
        /// <param name="macro"></param>
        public Macro(Macro macro)
        {
            // Uses the runtime type of the source, so only public fields of that type are listed;
            // the private _spokenForm is not among them.
            Type myType = macro.GetType();

            foreach (var field in myType.GetFields())
            {
                field.SetValue(this, field.GetValue(macro));
            }

            var properties = myType.GetProperties();

            // Read-only computed properties are skipped because they cannot be written. Properties
            // declared or overridden in a subclass are skipped because their DeclaringType is not
            // Macro.
            foreach (var prop in properties)
            {
                // We only allow to clone properties that are public, writable, and defined in our macro

                if(prop.CanWrite &&
                   prop.DeclaringType == typeof(Macro))
                {
                    // SpokenForm is copied through its getter, so a source with an empty spoken
                    // form and DisplayForm "open mail" yields a copy whose stored spoken form is
                    // "open mail". Lists and the dictionary are copied as references and end up
                    // shared with the source.
                    prop.SetValue(this, prop.GetValue(macro));
                }
            }

            // always create a new unique identifier
            this.MacroID = Guid.NewGuid();
        }
        #endregion

        #region public methods

        /// <summary>
        /// Check if the macro contains any failed action (even when wrapped in an ActionSequence)
        /// </summary>
        /// <returns></returns>
        public bool ContainsFailedActions()
        {
            // A macro without an action has nothing that could have failed.
            if (this.Action == null)
            {
                return false;
            }

            // if this action is a failed action, we can return
            if (this.Action is ActionFailed)
            {
                return true;
            }

            ActionSequence sequence = this.Action as ActionSequence;

            // Only the direct children of a top-level sequence are inspected; an ActionFailed
            // nested inside an inner ActionSequence is not found and the method returns false.
            if (sequence != null && sequence.Actions != null)
            {
                return sequence.Actions.Any(a => a is ActionFailed);
            }

            return false;
        }

        public override string ToString()
        {
            return this.DisplayForm;
        }

        public Macro CloneShallow()
        {
            // The copy constructor has already shared every list with the source. The initializer
            // replaces three of those lists with new lists holding the same elements, so adding or
            // removing entries on the clone leaves the source alone. Action, Variables and
            // DataSetsUsed stay shared, and the clone gets a new MacroID.
            var clonedMacro = new Macro(this)
            {
                // Values immutable typed are cloned via the copy constructor.
                Action = this.Action,
                Applications = Applications?.ToList(),
                ApplicationsBlacklist = ApplicationsBlacklist?.ToList(),
                WindowNames = WindowNames?.ToList()
            };

            return clonedMacro;
        }

        public Macro CloneDeep()
        {
            var clonedMacro = this.CloneShallow();

            // Only the action, the Applications entries and Variables are made independent here.
            // ApplicationsBlacklist and WindowNames keep the list copies from CloneShallow, with
            // shared elements, and DataSetsUsed stays the source's list. The new dictionary is
            // enough for Variables because its keys and values are immutable strings.
            clonedMacro.Action = this.Action?.CloneDeep();
            clonedMacro.Applications = this.Applications?.Select(app => app.Clone())?.ToList();
            clonedMacro.Variables = new Dictionary<string, string>(this.Variables);

            return clonedMacro;
        }

        public bool Equals(Macro macro)
        {
            if (macro == null)
            {
                return false;
            }
            
            // Actions must be both null or both present and equal; the other macro's action is the
            // one whose Equals override decides.
            if (Action == null)
            {
                if(macro.Action != null)
                {
                    return false;
                }
            }
            else 
            {
                if(macro.Action == null)
                {
                    return false;
                }

                if (!macro.Action.Equals(this.Action))
                {
                    return false;
                }
            }

            // MacroID, Variables, DataSetsUsed, RemoteExecutionEnabled and DoNotRequirePauses take
            // no part in equality. The list comparisons go through the null-aware IsEqualTo
            // extensions, so two null WindowNames lists match.
            var result =
                macro.DisplayForm == DisplayForm &&
                macro.AvailableOnMobile == AvailableOnMobile &&
                macro.InheritedFrom == InheritedFrom &&
                macro.IsInherited == IsInherited &&
                macro.IsHidden == IsHidden &&
                macro.SpokenForm == SpokenForm &&
                macro.Grammar == Grammar &&
                macro.HasGrammarError == HasGrammarError && 
                macro.Description == Description &&

                macro.WindowNames.IsEqualTo(WindowNames) &&
                macro.Applications.IsEqualTo(Applications) &&
                macro.ApplicationsBlacklist.IsEqualTo(ApplicationsBlacklist);
                
            return result;
        }


        /// <summary>
        /// Order-sensitive comparison using Equals(Macro) on each pair. Two nulls are equal, and
        /// the same list instance returns true without comparing elements.
        /// </summary>
        public static bool IsEqualTo(List<Macro> firstList, List<Macro> secondList)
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

        /// <summary>
        /// Child entries hide parent entries with exactly the same DisplayForm, compared
        /// case-sensitively with no trimming. Example: parent [A, B] and child [B', C] give [B', C,
        /// A]. Every DisplayForm must be non-null because Hashtable rejects null keys.
        /// </summary>
        public static List<Macro> ShadowMacroLayers(List<Macro> parentLayer, List<Macro> childLayer)
        {
            Hashtable macroTable = new Hashtable();

            foreach (Macro item in childLayer)
            {
                if (!macroTable.Contains(item.DisplayForm))
                {
                    macroTable.Add(item.DisplayForm, item.DisplayForm);
                }
            }

            List<Macro> resultLayer = new List<Macro>();
            // Reserves room for the largest possible result so the adds below never grow the list.
            resultLayer.Capacity = parentLayer.Count + childLayer.Count;

            // All child macros come first in their own order, including duplicate names within the
            // child layer.
            resultLayer.InsertRange(0, childLayer);

            foreach (Macro item in parentLayer)
            {
                if (!macroTable.Contains(item.DisplayForm))
                {
                    resultLayer.Add(item);
                }
            }
            return resultLayer;
        }

        #endregion    
    }
}
