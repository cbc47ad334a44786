/*
 * Validates the delay action's editor inputs with FluentValidation, choosing rules by DelayType: a
 * simple delay needs a positive number, and a wait-until-window delay needs a timeout above zero
 * and at most 60, plus a non-empty window title. Each numeric rule puts its localized text into
 * the CustomMessage argument, which WithMessage then shows as the error.
 */
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.UI.Validations;
using FluentValidation;
using ResourceManagement;
using System.Globalization;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    public class DelayViewModelValidator : ViewModelValidator<DelayViewModel>
    {
        public DelayViewModelValidator()
        {
            //Time Less than 
            RuleFor(x => x.DelayStrForGUI).Must((x, y, context) =>
            {
                const NumberStyles numberStyles = NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;
                // Only digits, one decimal point and thousands separators parse under the
                // invariant culture, so "1,500.5" gives 1500.5. A sign, spaces or other text make
                // TryParse fail and leave number at 0, which the next check reports as not above
                // zero.
                double.TryParse(y, numberStyles, CultureInfo.InvariantCulture, out double number);
                if(number <= 0)
                {
                    context.MessageFormatter.AppendArgument("CustomMessage", Localization.Get("Macros.Actions.Wait.Error.LessThanZero"));
                    return false;
                }
                else if (double.IsNaN(number))
                {
                    context.MessageFormatter.AppendArgument("CustomMessage", Localization.Get("Macros.Actions.Wait.Error.InvalidTime"));
                    return false;
                }
                return true;
            }).When(x => x.DelayType == DelayType.Simple).WithMessage("{CustomMessage}");

            //Time Out
            RuleFor(x => x.DelayForWindow).Must((x, y, context) =>
            {
                const NumberStyles numberStyles = NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;
                double.TryParse(y, numberStyles, CultureInfo.InvariantCulture, out double number);
                if (number <= 0)
                {
                    context.MessageFormatter.AppendArgument("CustomMessage", Localization.Get("Macros.Actions.Wait.Error.NoMax"));
                    return false;
                }
                else if (double.IsNaN(number))
                {
                    context.MessageFormatter.AppendArgument("CustomMessage", Localization.Get("Macros.Actions.Wait.Error.InvalidTime"));
                    return false;
                }
                else if (number > 60)
                {
                    context.MessageFormatter.AppendArgument("CustomMessage", Localization.Get("Macros.Actions.Wait.Error.LongMax"));
                    return false;
                }
                return true;
            }).When(x => x.DelayType == DelayType.UntilWindowOpen).WithMessage("{CustomMessage}");

            RuleFor(x => x.WindowTitle).NotEmpty().When(x => x.DelayType == DelayType.UntilWindowOpen).WithMessage(Localization.Get("Macros.Actions.Wait.Error.NoTitle"));
        }
    }
}
