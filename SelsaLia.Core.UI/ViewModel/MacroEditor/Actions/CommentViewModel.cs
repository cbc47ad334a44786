using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.UI.Validations;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    /// <summary>
    /// Editor state for a comment step: a note in the command that does nothing when it runs.
    /// </summary>
    public class CommentViewModel : BaseActionViewModel
    {
        private string _comment;

        public CommentViewModel() : this(null)
        {
        }

        public CommentViewModel(ActionComment action)
        {
            if (action != null)
            {
                Comment = action.Comment;
                ParameterName = action.ParameterName;
                ParameterValue = action.ParameterValue;
            }
            IsDirty = false;
        }

        public string Comment
        {
            get => _comment;
            set
            {
                if (_comment == value)
                    return;
                _comment = value;
                NotifyPropertyChanged(nameof(Comment));
                IsDirty = true;
            }
        }

        public override object Clone()
        {
            return new CommentViewModel { Comment = Comment, ParameterName = ParameterName, ParameterValue = ParameterValue, AdvancedMode = AdvancedMode };
        }

        public override string[] GetValidatedProperties()
        {
            return new string[] { };
        }
    }

    /// <summary>
    /// Registers no rules: an empty comment is allowed.
    /// </summary>
    public class CommentViewModelValidator : ViewModelValidator<CommentViewModel>
    {
    }
}
