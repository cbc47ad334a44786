using System.Collections.Generic;
using System.Linq;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using Xunit;

namespace SelsaLia.Tests.Core
{
    public class MacroModelTests
    {
        /// <summary>
        /// A sequence of two actions: typed text, then Control+S. FdKey values combine with "|".
        /// </summary>
        static Macro NewMacro(string name) => new Macro
        {
            DisplayForm = name,
            Action = new ActionSequence
            {
                Actions = { new ActionText { PlainText = "Signed", Format = ActionText.FormatType.Plain }, new ActionPressKeys { Keys = { FdKey.Control | FdKey.S } } }
            },
        };

        [Fact]
        public void DeepCloneEqualsOriginalUntilAnActionChanges()
        {
            var group = new MacroGroup { DisplayForm = "Notes", Macros = { NewMacro("sign off") } };

            // CloneDeep copies the action lists too, so adding to the clone's list must leave the
            // group's list at two actions.
            var clone = group.CloneDeep();

            // Equals compares contents, not references.
            Assert.True(clone.Equals(group));
            ((ActionSequence)clone.Macros[0].Action).Actions.Add(new ActionWait { TimeInMilliseconds = 10 });
            Assert.False(clone.Equals(group));
            Assert.Equal(2, ((ActionSequence)group.Macros[0].Action).Actions.Count);

            var keys = (ActionPressKeys)((ActionSequence)clone.Macros[0].Action).Actions[1];
            // Equals also compares the keys inside a key action, so changing one key makes the two
            // unequal.
            keys.Keys[0] = FdKey.Control | FdKey.P;
            Assert.False(keys.Equals(((ActionSequence)group.Macros[0].Action).Actions[1]));
        }

        [Fact]
        public void AvailabilityFollowsWindowsApplicationsAndBlacklist()
        {
            var group = new MacroGroup();
            // With no applications and no windows, a group is enabled everywhere and offered on
            // mobile.
            Assert.True(group.IsAlwaysEnabled);
            Assert.True(group.AvailableOnMobile);

            group.Applications.Add(new MacroApplication { Id = "mobile", IsMobile = true });
            // Any application makes the group conditional. A mobile one still keeps it on mobile.
            Assert.False(group.IsAlwaysEnabled);
            Assert.True(group.AvailableOnMobile);

            group.ApplicationsBlacklist.Add(new MacroApplication { Id = "other", IsMobile = true });
            // A blacklisted mobile application takes the group off mobile.
            Assert.False(group.AvailableOnMobile);

            var desktopOnly = new Macro { WindowNames = new List<string> { "Editor" } };
            // A macro tied to window names is not offered on mobile.
            Assert.False(desktopOnly.AvailableOnMobile);
        }

        [Fact]
        public void ChildLayerShadowsParentMacrosByName()
        {
            var parent = new MacroGroup { DisplayForm = "G", InheritedFrom = "site", Macros = { NewMacro("A"), NewMacro("B") } };
            var child = new MacroGroup { DisplayForm = "G", Macros = { NewMacro("B"), NewMacro("C") } };

            // Groups pair up by DisplayForm. The child's macros come first, followed by the
            // parent's macros whose names the child lacks, so the parent's "B" is dropped.
            var result = MacroGroup.ShadowMacroLayers(new List<MacroGroup> { parent }, new List<MacroGroup> { child });

            var merged = Assert.Single(result);
            Assert.Equal(new[] { "B", "C", "A" }, merged.Macros.Select(m => m.DisplayForm));
            // The child's macro objects are reused, not copied.
            Assert.Same(child.Macros[0], merged.Macros[0]);
            // InheritedFrom comes from the parent group.
            Assert.Equal("site", merged.InheritedFrom);
            // The merge builds a new list and leaves the child's own list at two macros.
            Assert.Equal(2, child.Macros.Count);
        }
    }
}
