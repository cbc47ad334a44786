/*
 * Macro action holding only comment text; both its clone and its equality use Comment alone,
 * leaving ParameterName and ParameterValue out.
 */
namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionComment : ActionBase
    {
        public string Comment { get; set; }

        public override IMacroAction CloneDeep()
        {
            return new ActionComment
            {
                Comment = Comment,
            };
        }

        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionComment;
            return action != null && action.Comment == Comment;
        }
    }
}
