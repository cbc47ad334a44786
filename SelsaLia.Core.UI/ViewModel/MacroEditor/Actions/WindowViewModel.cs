/*
 * Edits a window macro action: a window title and one of five operations chosen by tabs, each tab
 * coloured by whether it matches ActionType. Loading from an ActionWindow writes the backing
 * fields directly, so no change notifications fire and the model ends with IsDirty false.
 */
using ApplicationInterfaceLib.Core.Macros;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
	public class WindowViewModel : BaseActionViewModel
	{
		private string _windowTitle;
		/// <summary>
		/// Starts as GetList, the same type the constructor assigns for new actions.
		/// </summary>
		private WindowActionType? _actionType = WindowActionType.GetList;

		public WindowViewModel() : this((ActionWindow)null)
		{
		}

		public WindowViewModel(ActionWindow action)
		{
			// Goes through the setter, so the tab notifications fire even for a new action.
			ActionType = WindowActionType.GetList;
			if (action == null)
				return;
			// Fields are set directly, bypassing the dirty marking in the WindowTitle setter.
			_windowTitle = action.WindowTitle;
			_actionType = action.Type;
			ParameterName = action.ParameterName;
			ParameterValue = action.ParameterValue;
			IsDirty = false;
		}

		public string WindowTitle
		{
			get { return _windowTitle; }
			set
			{
				if (_windowTitle == value)
					return;
				_windowTitle = value;
				NotifyPropertyChanged("WindowTitle");
				IsDirty = true;
			}
		}

		#region Tabs

		/// <summary>
		/// Blue marks the tab matching ActionType, grey marks the others.
		/// </summary>
		public Color Tab1Color =>
			ActionType == WindowActionType.GetList ? Color.FromHex("#75baff") : Color.FromHex("#e6e6e6");

		public Color Tab2Color =>
			ActionType == WindowActionType.Minimize ? Color.FromHex("#75baff") : Color.FromHex("#e6e6e6");

		public Color Tab3Color =>
			ActionType == WindowActionType.Maximize ? Color.FromHex("#75baff") : Color.FromHex("#e6e6e6");

		public Color Tab4Color => ActionType == WindowActionType.SetFocus ? Color.FromHex("#75baff") : Color.FromHex("#e6e6e6");
		public Color Tab5Color => ActionType == WindowActionType.Close ? Color.FromHex("#75baff") : Color.FromHex("#e6e6e6");

		public ICommand Tab1Command => new Command(() => { ActionType = WindowActionType.GetList; });

		public ICommand Tab2Command => new Command(() => { ActionType = WindowActionType.Minimize; });

		public ICommand Tab3Command => new Command(() => { ActionType = WindowActionType.Maximize; });

		public ICommand Tab4Command => new Command(() => { ActionType = WindowActionType.SetFocus; });

		public ICommand Tab5Command => new Command(() => { ActionType = WindowActionType.Close; });

		#endregion

		public WindowActionType? ActionType
		{
			get { return _actionType; }
			set
			{
				// Null is ignored and keeps the previous type; there is no equality check, so
				// tapping the selected tab again still raises all six notifications, and IsDirty
				// is not touched.
				if (value == null)
					return;
				_actionType = value;
				NotifyPropertyChanged("ActionType");
				NotifyPropertyChanged("Tab1Color");
				NotifyPropertyChanged("Tab2Color");
				NotifyPropertyChanged("Tab3Color");
				NotifyPropertyChanged("Tab4Color");
				NotifyPropertyChanged("Tab5Color");
			}
		}

		public override object Clone()
		{
			return new WindowViewModel()
			{
				WindowTitle = WindowTitle,
				ActionType = ActionType,
				ParameterName = ParameterName,
				ParameterValue = ParameterValue,
				AdvancedMode = AdvancedMode
			};
		}

		/// <summary>
		/// No properties are named for validation.
		/// </summary>
		public override string[] GetValidatedProperties()
		{
			return new string[] { };
		}
	}
}
