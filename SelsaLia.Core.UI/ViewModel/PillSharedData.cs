/*
 * Supplies the localized status texts and fixed colours that pill status views share as static
 * members. Each text is looked up by key in the localization manager once, when the class is first
 * used, and keeps that value afterwards.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
	public class PillSharedData
	{
		public static string DISPLAY_PLEASESIGNIN = ResourceManagement.Localization.Get("Pill.Status.Unauthenticated");
		public static string DISPLAY_UNKNOWNUSER = ResourceManagement.Localization.Get("Pill.Status.UnknownUser");

		public static string DISPLAY_SIGNINGIN = ResourceManagement.Localization.Get("Pill.Status.SigningIn");
		public static string DISPLAY_SIGNINGOUT = ResourceManagement.Localization.Get("Pill.Status.SigningOut");
		public static string DISPLAY_CHANGINGDOMAINS = ResourceManagement.Localization.Get("Pill.Status.ChangingDomains");
		public static string DISPLAY_RECONNECTING = ResourceManagement.Localization.Get("Pill.Status.Reconnecting");
		public static string DISPLAY_SLEEPYTIME = ResourceManagement.Localization.Get("Pill.Status.Sleeping");

		/// <summary>
		/// Each colour is built from 0–255 red, green and blue components and is fully opaque.
		/// </summary>
		public static readonly Color COLOR_ERROR = Color.FromRgb(255, 29, 34);
		public static readonly Color COLOR_REC = Color.FromRgb(24, 243, 24);
		public static readonly Color COLOR_WARN = Color.FromRgb(255, 115, 0);
		public static readonly Color COLOR_IDLE = Color.FromRgb(223, 223, 223);

		public static readonly Color COLOR_CONNECTORSERVER = Color.FromRgb(0, 153, 255);
		public static readonly Color COLOR_CONNECTORLOCAL = Color.FromRgb(255, 215, 32);

	}
}
