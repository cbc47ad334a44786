using System;
using ApplicationInterfaceLib.Core.Macros;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.UI;
using SelsaLia.Core.Macros;
using ResourceManagement;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor
{
    /// <summary>
    /// Produces duplicate-name warnings for macros, either as text or as a flag, and asks the user
    /// before a duplicate is saved.
    /// </summary>
    public class MacroDuplicateConverter 
    {
        public object Convert(Macro macro, MainMacrosViewModel vm, MacroGroupModel group, Type targetType)
        {
            // With no group given, the view model's current group is checked.
            if (group == null)
                group = vm.CurrentGroup;

            return conversion(macro, group, vm.DuplicateList, targetType);
        }

        /// <summary>
        /// Returns true when saving should go ahead: either no duplicate exists, or the user chose
        /// Save Anyway. Only an explicit No cancels.
        /// </summary>
        public bool DisplayDuplicateWarningPopUp(string newName, Guid? MacroID, MacroGroup group, MacroDuplicationList dupeList, IFluencyForm view = null)
        {
            string error = WarnIfDuplicate(newName, MacroID, group, dupeList);
            if (!string.IsNullOrEmpty(error))
            {
                DialogRequest msg = new DialogRequest(error + " " + Localization.Get("Common.AreYouSureSavePrompt"));
                msg.Title = Localization.Get("Common.AreYouSureTitle");
                msg.Buttons = MessageBoxButton.YesNo;
                msg.OverrideButtonText = new string[] { Localization.Get("Common.SaveAnyway"), Localization.Get("Common.Cancel") };

                msg.ParentForm = view;
                if (ApplicationControl.Core.NotificationDisplay.Notification.ShowDialog(msg) == DialogResult.No)
                {
                    return false;
                }
            }
            return true;
        }

        public string WarnIfDuplicate(string newName, Guid? MacroID, MacroGroup group, MacroDuplicationList dupeList)
        {
            // Every macro sharing the spoken name, across all groups; the macro being edited may
            // be among them.
            var macros = dupeList.MacrosByDisplayForm(newName);
            if (macros.Count > 0)
            {
                foreach (MacroGroupLinker linker in macros)
                {
                    // If a MacroID was passed in, skip that macro in our checks
                    if (MacroID != null && linker.Macro.Macro.MacroID.Equals(MacroID.Value))
                        continue;

                    MacroGroupModel g = linker.MacroGroup;

                    // Found a duplicate, keep this error
                    if (group.Equals(g))
                    {
                        return Localization.Get("Macros.Edit.Error.DupeInSameGroup");
                    }
                    else
                    {
                        return Localization.GetFormat("Macros.Edit.Error.DupeInDiffGroup", g.DisplayForm);
                    }
                }
            }
            return null;
        }

        private object conversion(Macro currentMacro, MacroGroupModel currentGroup, MacroDuplicationList dupeList, Type targetType)
        {
            // With no list or group, neither text nor flag can be produced, so the caller gets
            // null whatever the target type.
            if (dupeList == null || currentGroup == null)
                return null;

            var dupes = dupeList.DuplicatesByGroup(currentGroup); // Duplicate list from the current Macro group
            bool isThereMacroDupesInGroup = dupes.Count > 0; // Duplicate found in this macro group

            Macro macroInGroup = null; // Will be set if duplicate found in group
            if (isThereMacroDupesInGroup)
                macroInGroup = dupes[0].Macro;

            MacroGroup duplicateMacroGroup = null; // Will be set if duplciate found outside of group

            Macro macroToUse = null;
            bool notMacroFails = false;
            // the macro could be null now depending on which method is called for the conversion, so decide which macro to use
            if (currentMacro == null)
            {
                notMacroFails = true;
                macroToUse = macroInGroup;
            }
            else
            {
                macroToUse = currentMacro;
            }

            // now for the duplicate checks, check to see if the macro being worked on has more than one instance in the dupe list
            if (macroToUse != null)
            {
                var macroDupes = dupeList.MacrosByDisplayForm(macroToUse);
                // A count of one is just the macro itself; only a second entry means a real
                // duplicate.
                if (macroDupes.Count > 1)
                {
                    // there is more than one macro in the dupe list, find it and get the group it is in
                    foreach (var item in macroDupes)
                    {
                        // The first entry with a different MacroID supplies the group to report,
                        // which may be the current group or another.
                        if (item.Macro.Macro.MacroID != macroToUse.MacroID)
                        {
                            duplicateMacroGroup = item.MacroGroup.MacroGroup;
                            break;
                        }
                    }
                }
            }


            // need to provide a retrun value based on target type, in this case string and bool are supported
            if (targetType == typeof(string))
            {
                if (duplicateMacroGroup == null)
                    return null;
                else
                {
                    // Group rows and macro rows use different message keys for the same two cases.
                    if (notMacroFails) // means the converter is called from MacroGroupModel where currentMacro will be null
                    {
                        if (duplicateMacroGroup.Equals(currentGroup)) // duplicates are in the same group
                            return Localization.Get("Macros.Group.Error.DupeInSameGroup");
                        else
                            return Localization.GetFormat("Macros.Group.Error.DupeInDiffGroup", duplicateMacroGroup.DisplayForm);
                    }
                    else
                    {
                        if (duplicateMacroGroup.Equals(currentGroup)) // duplicates are in the same group
                            return Localization.Get("Macros.Edit.Error.DupeInSameGroup");
                        else
                            return Localization.GetFormat("Macros.Edit.Error.DupeInDiffGroup", duplicateMacroGroup.DisplayForm);
                    }
                }
            }
            else if (targetType == typeof(bool))
            {
                if (duplicateMacroGroup == null)
                    return false;
                else
                    return true;
            }

            // Target types other than string and bool are not supported and give null.
            return null;
        }
    }
}
