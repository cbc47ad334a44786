/*
 * Builds localized text that describes where a macro or macro group is available, as either a list
 * of strings or one space-joined string. Both public entry points feed the five-argument Convert.
 * That method returns null for a missing group, then picks a tooltip builder or a short-label
 * builder depending on isToolTip and on whether a macro is given. Macro builders defer to the
 * group when the macro takes its availability from it. Group builders reduce the group to a
 * "limited" or "everywhere" label, or to a list of applications or window names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.Macros;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class AvailabilityConverter : IMacroAvailabilityDescription
	{
		public string DescribeAvailability(MacroGroup group, Macro macro)
		{
			// Produces short, non-tooltip text joined into one string with the from-group tag
			// suppressed, so a macro that inherits its availability yields an empty string.
			return Convert(group, macro, typeof(string), true, false) as string;
		}

		public object Convert(
			object[] values,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			// Takes the first MacroGroup and the first Macro from the bound values whatever their
			// positions; either may be absent and then becomes null.
			var group = values.FirstOrDefault(v => v is MacroGroup) as MacroGroup;
			var macro = values.FirstOrDefault(v => v is Macro) as Macro;

			// parameter must be a boxed bool that chooses tooltip text; this path always adds the
			// from-group tag for inheriting macros.
			return Convert(group, macro, targetType, (bool)parameter, true);
		}

		public object Convert(
			MacroGroup group,
			Macro macro,
			Type targetType,
			bool isToolTip,
			bool addSameAsGroupTag)
		{
			// Without a group nothing is described, even when a macro is supplied.
			if (group == null)
			{
				return null;
			}
			
			var availabilityString = new List<string>();

			if (isToolTip)
			{
				var availabiltyStr = macro != null ? GetMacroTooltipDescription(macro, group) : GetGroupTooltipDescription(group);

				if (availabiltyStr != null)
				{
					availabilityString.Add(availabiltyStr);
				}
			}
			else if (macro != null)
			{
				availabilityString.AddRange(GetMacroDescription(macro, addSameAsGroupTag));
			}
			else
			{
				var availabiltyStr = GetGroupDescription(group);

				if (availabiltyStr != null)
				{
					availabilityString.Add(availabiltyStr);
				}
			}

			// Only exact type matches are honoured: a request for List<string> or object falls
			// through to null.
			if (targetType == typeof(IEnumerable<string>))
			{
				return availabilityString;
			}

			if (targetType == typeof(string))
			{
				// Every branch above adds at most one entry, so the result is that entry or an
				// empty string.
				return string.Join(" ", availabilityString.ToArray());
			}

			return null;
		}

		private List<string> GetMacroDescription(Macro macro, bool addSameAsGroupTag)
		{
			var availabilityString = new List<string>();

			// Precedence for short labels is inherited, then always enabled, then window names
			// (each quoted), then whitelisted applications, then blacklisted applications; a macro
			// matching none yields an empty list.
			if (macro == null || macro.AvailabilityFromGroup)
			{
				if (addSameAsGroupTag)
				{
					availabilityString.Add(Localization.Get("Macros.Main.Group.FromGroup"));
				}
			}
			else if (macro.IsAlwaysEnabled)
			{
				availabilityString.Add(Localization.Get("Macros.Main.Group.AvailableEverywhere"));
			}
			else if (macro.WindowNames != null && macro.WindowNames.Any())
			{
				availabilityString.Add(string.Join(", ", macro.WindowNames.Select(name => "\"" + name + "\"")));
			}
			else if (macro.Applications != null && macro.Applications.Any())
			{
				availabilityString.Add(string.Join(", ", macro.Applications.Select(app => app.DisplayText)));
			}
			else if (macro.ApplicationsBlacklist != null && macro.ApplicationsBlacklist.Any())
			{
				availabilityString.Add(string.Join(", ", macro.ApplicationsBlacklist.Select(app => app.DisplayText)));
			}

			return availabilityString;
		}

		private string GetMacroTooltipDescription(Macro macro, MacroGroup group)
		{
			// Tooltip precedence differs from the short label: applications come before window
			// names, and a macro with no restriction at all falls back to "available everywhere".
			if (macro.AvailabilityFromGroup)
			{
				return GetGroupTooltipDescription(group);
			}

			if (macro.IsAlwaysEnabled)
			{
				return Localization.Get("Macros.Main.Group.AvailableEverywhere");
			}

			if (macro.Applications != null && macro.Applications.Any())
			{
				return (Localization.Get("Macros.Availability.Tooltip.Whitelist") + " " +
				        string.Join(", ", macro.Applications.Select(app => app.DisplayText)));
			}

			if (macro.ApplicationsBlacklist != null && macro.ApplicationsBlacklist.Any())
			{
				return (Localization.Get("Macros.Availability.Tooltip.Blacklist") + " " +
				        string.Join(", ", macro.ApplicationsBlacklist.Select(app => app.DisplayText)));
			}

			if (macro.WindowNames != null && macro.WindowNames.Any())
			{
				return string.Join(", ", macro.WindowNames.Select(name => "\"" + name + "\""));
			}

			return Localization.Get("Macros.Main.Group.AvailableEverywhere");
		}

		private string GetGroupTooltipDescription(MacroGroup group)
		{
			// A macro counts as specific when it neither runs everywhere nor inherits from the
			// group.
			var includesSpecificMacros = group.Macros.Any(m => !m.IsAlwaysEnabled && !m.AvailabilityFromGroup);
			// An unrestricted group with no specific macros needs no tooltip, so null is returned
			// and the caller adds nothing.
			if (group.IsAlwaysEnabled && !includesSpecificMacros)
			{
				return null;
			}

			if (group.Applications != null && group.Applications.Any())
			{
				return (Localization.Get("Macros.Availability.Tooltip.Whitelist") + " " +
				        string.Join(", ", group.Applications.Select(app => app.DisplayText)));
			}

			if (group.ApplicationsBlacklist != null && group.ApplicationsBlacklist.Any())
			{
				return (Localization.Get("Macros.Availability.Tooltip.Blacklist") + " " +
				        string.Join(", ", group.ApplicationsBlacklist.Select(app => app.DisplayText)));
			}

			if (group.WindowNames != null && group.WindowNames.Any())
			{
				return string.Join(", ", group.WindowNames.Select(name => "\"" + name + "\""));
			}

			return Localization.Get("Macros.Main.Group.AvailableEverywhere");
		}

		private string GetGroupDescription(MacroGroup group)
		{
			// Example: an always-enabled group holding one macro with both flags false still reads
			// "limited", because that macro narrows availability.
			if (!group.IsAlwaysEnabled)
			{
				return Localization.Get("Macros.Main.Group.Limited");
			}

			if (group.Macros.Any(m => !m.IsAlwaysEnabled && !m.AvailabilityFromGroup))
			{
				return Localization.Get("Macros.Main.Group.Limited");
			}

			return Localization.Get("Macros.Main.Group.AvailableEverywhere");
		}

		public object[] ConvertBack(
			object value,
			Type[] targetTypes,
			object parameter,
			CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
