/*
 * A routing effect that Xamarin.Forms resolves through EffectID to a platform implementation. It
 * carries the severity, message and icon layout for the platform side to render.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Validations
{
    public class ValidationEffect : RoutingEffect
    {
        public static readonly string EffectID = "welrevan.ValidationEffect";

        public ValidationEffect() : base(EffectID)
        {
        }

        public ValidationType Type { get; set; }

        public string ValidationMessage { get; set; }

        public int AdditionalRightMargin { get; set; }

        public bool CenterIcon { get; set; }
    }
}
