/*
 * Routes to the welrevan.InteractionEffect platform effect. OnInteraction finds the element's
 * first ElementBehavior with a matching MouseAction and executes its command if CanExecute allows.
 */
using System;
using System.Linq;
using SelsaLia.Core.UI.Behaviors;
using Xamarin.Forms;

namespace SelsaLia.Core.UI
{
	public class InteractionEffect : RoutingEffect
	{
		public class InteractionEventArgs : EventArgs
		{
		}

		public InteractionEffect() : base("welrevan.InteractionEffect")
		{
		}

		public MouseInteractionType MouseAction { get; set; }

		public void OnInteraction(VisualElement element, MouseInteractionType mouseAction, InteractionEventArgs args)
		{
			// A null Behaviors collection or no matching behavior gives null, so nothing runs.
			var behavior = element.Behaviors?.FirstOrDefault(x => x is ElementBehavior && ((ElementBehavior)x).MouseAction == mouseAction) as ElementBehavior;

			if (behavior != null)
			{
				// A null Command counts as not executable.
				if (behavior.Command?.CanExecute(behavior.CommandParameter) ?? false)
				{
					behavior.Command?.Execute(behavior.CommandParameter);
				}
			}
		}
	}
}
