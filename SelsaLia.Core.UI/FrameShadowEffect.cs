using Xamarin.Forms;

namespace SelsaLia.Core.UI
{
	/// <summary>
	/// This class helps us to give a custom shadow to a View
	/// </summary>
	public class FrameShadowEffect : RoutingEffect
	{
		/// <summary>
		/// The resolve name has to match the one the platform renderer registers under "welrevan",
		/// or the shadow is silently not applied.
		/// </summary>
		public FrameShadowEffect() : base("welrevan.FrameShadowEffect")
		{
		}

		/// <summary>
		/// Gets or sets the color of the border.
		/// </summary>
		/// <value>The color of the border.</value>
		public Color BorderColor { get; set; } = Color.DarkGray;
	}
}
