/*
 * Edits a mouse macro action: a click type chosen by four tabs, a point picked by an on-screen
 * capture, and one of nine coordinate origins. The constructor resolves an IMouseCapture from the
 * container and subscribes to its CoordinatesCaptured event. When an action is given, the
 * constructor copies its stored point, window size, origin and parameters, and converts the point
 * to origin-relative text for the GUI. OpenMouseCaptureCommand disables the click area and starts
 * a capture for the selected origin. The captured handler stores the absolute point and overlay
 * size in X, Y and the window size, puts the relative values into the text fields, and re-enables
 * the click area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ApplicationInterfaceLib.Core.Macros;
using Autofac;
using static SelsaLia.Core.UI.Element.DropDown;
using SelsaLia.Core.UI.Pages.MacroEditor;
using FluentValidation;
using ResourceManagement;
using Xamarin.Forms;
using UiThreadUtil = ApplicationControl.Core.UiThreadUtil;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
	public class MouseViewModel : BaseActionViewModel
	{
		#region Member Variables

		/// <summary>
		/// Resolved once per instance in the constructor; each instance, clones included, adds its
		/// own CoordinatesCaptured handler to it.
		/// </summary>
		private IMouseCapture _mouseCapture;
		/// <summary>
		/// Action this model was loaded from, or null; Clone rebuilds from it before copying the
		/// current edits.
		/// </summary>
		private ActionMouse _mouseAction;
		/// <summary>
		/// Backs ClickAreaEnabled: set false when a capture is requested, and true when one
		/// finishes, when no origin is chosen, or when an existing action is loaded.
		/// </summary>
		private bool _clickAreaEnabled;
		/// <summary>
		/// The nine origin choices; Value holds the CoordinatesOrigin enum, which is what the
		/// constructor and Clone match on because every instance builds its own item objects.
		/// </summary>
		private readonly IList<DropDownItem> _coordinatesList = new List<DropDownItem>
		{
			new DropDownItem
			{
				Title = Localization.Get("Macros.Actions.Mouse.Origin.TopLeft"),
				Value = CoordinatesOrigin.TopLeft,
				Image = "MacroEditor/coordinates top left.png"
			},
			new DropDownItem
			{
				Title = Localization.Get("Macros.Actions.Mouse.Origin.TopRight"),
				Value = CoordinatesOrigin.TopRight,
				Image = "MacroEditor/coordinates top right.png"
			},
			new DropDownItem
			{
				Title = Localization.Get("Macros.Actions.Mouse.Origin.BottomLeft"),
				Value = CoordinatesOrigin.BottomLeft,
				Image = "MacroEditor/coordinates bottom left.png"
			},
			new DropDownItem
			{
				Title = Localization.Get("Macros.Actions.Mouse.Origin.BottomRight"),
				Value = CoordinatesOrigin.BottomRight,
				Image = "MacroEditor/coordinates bottom right.png"
			},
			new DropDownItem
			{
				Title = Localization.Get("Macros.Actions.Mouse.Origin.TopCenter"),
				Value = CoordinatesOrigin.TopCenter,
				Image = "MacroEditor/coordinates top center.png"
			},
			new DropDownItem
			{
				Title = Localization.Get("Macros.Actions.Mouse.Origin.BottomCenter"),
				Value = CoordinatesOrigin.BottomCenter,
				Image = "MacroEditor/coordinates bottom center.png"
			},
			new DropDownItem
			{
				Title = Localization.Get("Macros.Actions.Mouse.Origin.MiddleLeft"),
				Value = CoordinatesOrigin.MiddleLeft,
				Image = "MacroEditor/coordinates middle left.png"
			},
			new DropDownItem
			{
				Title = Localization.Get("Macros.Actions.Mouse.Origin.MiddleRight"),
				Value = CoordinatesOrigin.MiddleRight,
				Image = "MacroEditor/coordinates middle right.png"
			},
			new DropDownItem
			{
				Title = Localization.Get("Macros.Actions.Mouse.Origin.MiddleCenter"),
				Value = CoordinatesOrigin.MiddleCenter,
				Image = "MacroEditor/coordinates middle.png"
			},
		};
		/// <summary>
		/// Entry texts for the point, relative to the chosen origin, unlike X and Y, which hold the
		/// absolute point; both start as "0".
		/// </summary>
		private string _xStrForGui = 0.ToString();
		private string _yStrForGui = 0.ToString();
		/// <summary>
		/// Null only until the constructor assigns LeftClick.
		/// </summary>
		private MouseActionType? _actionType;
		/// <summary>
		/// Null for a new action until an origin is picked; a capture will not start while it is
		/// null.
		/// </summary>
		private DropDownItem _origin;

		#endregion

		#region Constructors

		public MouseViewModel() : this((ActionMouse)null)
		{
		}

		public MouseViewModel(ActionMouse action)
		{
			_mouseAction = action;
			_mouseCapture = AppContainer.Container.Resolve<IMouseCapture>();
			_mouseCapture.CoordinatesCaptured += _mouseCapture_CoordinatesCaptured;
			// Runs before the null check, so a new action starts as LeftClick; as a setter call it
			// also raises the tab colour notifications.
			ActionType = MouseActionType.LeftClick;
			// A new action keeps X and Y at 0, has no origin, and leaves ClickAreaEnabled false.
			if (action == null)
				return;
			X = action.X;
			Y = action.Y;
			ActionType = action.Type;

			OriginalWindowWidth = action.OriginalWindowWidth;
			OriginalWindowHeight = action.OriginalWindowHeight;
			// First throws InvalidOperationException if the stored origin matches none of the nine
			// items.
			Origin = CoordinatesOrgins.First(co => (CoordinatesOrigin) co.Value == action.Origin);
			ParameterName = action.ParameterName;
			ParameterValue = action.ParameterValue;
			// Converts the stored absolute point into origin-relative numbers for the text fields,
			// using the window size recorded with the action.
			var point = _mouseCapture.TranslateToRelativeCoords(action.Origin, new Size(OriginalWindowWidth, OriginalWindowHeight),
				new Point(X, Y));
			XStrForGui = point.X.ToString();
			YStrForGui = point.Y.ToString();
			ClickAreaEnabled = true;
		}

		#endregion
		#region Properties

		public bool ClickAreaEnabled
		{
			get { return _clickAreaEnabled; }
			set
			{
				_clickAreaEnabled = value;
				NotifyPropertyChanged("ClickAreaEnabled");
			}
		}

		public MouseActionType? ActionType
		{
			get { return _actionType; }
			set
			{
				// The equality check keeps repeated taps on the same tab from marking the action
				// dirty; a null value is stored as LeftClick.
				if (_actionType == value)
					return;
				_actionType = value ?? MouseActionType.LeftClick;
				NotifyPropertyChanged("ActionType");
				NotifyPropertyChanged("Tab1Color");
				NotifyPropertyChanged("Tab2Color");
				NotifyPropertyChanged("Tab3Color");
				NotifyPropertyChanged("Tab4Color");
				IsDirty = true;
			}
		}

		public int OriginalWindowWidth { get; set; }

		public int OriginalWindowHeight { get; set; }

		public DropDownItem Origin
		{
			get => _origin;
			set
			{
				_origin = value;
				NotifyPropertyChanged(nameof(Origin));
			}
		}

		public IList<DropDownItem> CoordinatesOrgins => _coordinatesList;

		/// <summary>
		/// The selected tab is drawn in blue and the rest in grey; the ActionType setter raises
		/// change notifications for all four colours.
		/// </summary>
		public Color Tab1Color => ActionType == MouseActionType.LeftClick ? Color.FromHex("#75baff") : Color.FromHex("#e6e6e6");

		public Color Tab2Color => ActionType == MouseActionType.DoubleClick ? Color.FromHex("#75baff") : Color.FromHex("#e6e6e6");

		public Color Tab3Color => ActionType == MouseActionType.RightClick ? Color.FromHex("#75baff") : Color.FromHex("#e6e6e6");

		public Color Tab4Color => ActionType == MouseActionType.MousedownMouseup ? Color.FromHex("#75baff") : Color.FromHex("#e6e6e6");

		/// <summary>
		/// A new Command is built on each read; each one only assigns ActionType, so colours and
		/// IsDirty follow from the setter.
		/// </summary>
		public ICommand Tab1Command => new Command(() => { ActionType = MouseActionType.LeftClick; });

		public ICommand Tab2Command => new Command(() => { ActionType = MouseActionType.DoubleClick; });

		public ICommand Tab3Command => new Command(() => { ActionType = MouseActionType.RightClick; });

		public ICommand Tab4Command => new Command(() => { ActionType = MouseActionType.MousedownMouseup; });

		/// <summary>
		/// Absolute point from the last capture or the loaded action; it has a private setter and
		/// raises no change notification.
		/// </summary>
		public float X { get; private set; }

		public string XStrForGui
		{
			get { return _xStrForGui; }
			set
			{
				if (_xStrForGui == value)
					return;
				_xStrForGui = value;
				NotifyPropertyChanged("XStrForGui");
				IsDirty = true;
			}
		}

		public float Y { get; private set; }

		public string YStrForGui
		{
			get { return _yStrForGui; }
			set
			{
				if (_yStrForGui == value)
					return;
				_yStrForGui = value;
				NotifyPropertyChanged("YStrForGui");
				IsDirty = true;
			}
		}

		#endregion
		#region Overridden Methods

		public override object Clone()
		{
			// Built from the original action, then overwritten with the current edits, including
			// the current X and Y.
			var viewModel = new MouseViewModel(_mouseAction) {ActionType = ActionType, OriginalWindowWidth = OriginalWindowWidth, OriginalWindowHeight = OriginalWindowHeight};
			viewModel.X = X;
			viewModel.Y = Y;
			// Looked up by enum value because the clone has its own item list. Stays null if Origin
			// is null.
			viewModel.Origin = Origin == null ? null : viewModel.CoordinatesOrgins.FirstOrDefault(x => (CoordinatesOrigin)x.Value == (CoordinatesOrigin)Origin.Value);
			viewModel.ParameterName = ParameterName;
			viewModel.ParameterValue = ParameterValue;
			viewModel.XStrForGui = XStrForGui;
			viewModel.YStrForGui = YStrForGui;
			return viewModel;
		}

		/// <summary>
		/// No property of this model is named for validation.
		/// </summary>
		public override string[] GetValidatedProperties()
		{
			return new string[] {};
		}

		#endregion
		/// <summary>
		/// Raised when a capture is requested, before the delayed start.
		/// </summary>
		public event EventHandler ChangeFocus;

		public ICommand OpenMouseCaptureCommand => new Command(
			() =>
			{
				// The click area stays disabled until CoordinatesCaptured fires or the origin
				// check below finds none.
				ClickAreaEnabled = false;
				ChangeFocus?.Invoke(this, EventArgs.Empty);


				// The capture is started on the UI thread through UiThreadUtil, 100 ms after the
				// command runs.
				UiThreadUtil.Invoke(async () =>
				{
					await Task.Delay(100);
					// Capture is not started if no origin has been chosen, because Origin is null until set.
					if (Origin == null)
					{
						ClickAreaEnabled = true;
						return;
					}
					// A new CoordinatesWindowPage is created for each capture; the event hands
					// back a page of this type.
					_mouseCapture.Start(new CoordinatesWindowPage(), (CoordinatesOrigin)Origin.Value);
				});
			}, () => true);

		/// <summary>
		/// The click area is re-enabled first, so a null page still clears the pending state
		/// without changing the point.
		/// </summary>
		private void _mouseCapture_CoordinatesCaptured(object sender, CoordinatesWindowPage e)
		{
			ClickAreaEnabled = true;
			if (e == null)
				return;
			// The overlay size becomes the reference window size that the constructor later uses
			// to translate X and Y back into relative text.
			OriginalWindowHeight = e.OverlaySize.Height;
			OriginalWindowWidth = e.OverlaySize.Width;
			// ActualX and ActualY are cast to float; RelativeX and RelativeY are already strings
			// and go through the text setters, which mark the model dirty when they change.
			X = (float)e.ActualX;
			Y = (float)e.ActualY;
			XStrForGui = e.RelativeX;
			YStrForGui = e.RelativeY;


		}
	}
}
