/*
 * A routing effect for hover changes: RaiseMouseOverEvent passes the stored bindable as sender and
 * the flag as payload to MouseOver subscribers.
 */
using System;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Effects
{
	public class MouseOverEffect : RoutingEffect
	{
		private BindableObject bindable;
		public static readonly string EffectID = "welrevan.MouseOverEffect";

		public MouseOverEffect(BindableObject bindable): base(EffectID)
		{
			this.bindable = bindable;
		}

		public event EventHandler<EventArgs<Boolean>> MouseOver;
		public void RaiseMouseOverEvent(Boolean value)
		{
			// With no subscribers, nothing is raised.
			MouseOver?.Invoke(bindable, new EventArgs<Boolean>(value));
		}

	}
}
