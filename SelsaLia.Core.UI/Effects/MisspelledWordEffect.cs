/*
 * A routing effect carrying misspelled-word data for the platform effect registered under
 * EffectID.
 */
using System.Collections.Generic;
using SelsaLia.Core.UI.Behaviors;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Effects
{
	public class MisspelledWordEffect : RoutingEffect
	{
		/// <summary>
		/// Holds the caller's list reference, so later changes to that list show through
		/// Misspelleds.
		/// </summary>
		private List<TextBoxSpellChecker.MisspelledData> _misspelleds;
		public static readonly string EffectID = "welrevan.MisspelledWordEffect";

		public MisspelledWordEffect(List<TextBoxSpellChecker.MisspelledData> misspelledWordDatas) : base(EffectID)
		{
			_misspelleds = misspelledWordDatas;
		}

		public List<TextBoxSpellChecker.MisspelledData> Misspelleds
		{
			get { return _misspelleds; }
		}
	}
}
