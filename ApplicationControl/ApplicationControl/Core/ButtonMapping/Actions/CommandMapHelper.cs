/*
 * Normalizes a command id that carries a token count, such as SELECT_NEXT_3_TOKENS, into a generic
 * id with N in place of the number, and keeps the count separately.
 */
using System.Linq;

namespace ApplicationControl.Core.ButtonMapping.Actions
{
  public class CommandMapHelper
  {
    public string CommandId { get; set; }
    public int NumTokensToSelect { get; set; }
    public string CommandText { get; set; }

    private readonly string[] _commandswithTokens = {"SELECT", "DELETE", "BOLDFACE", "ITALICIZE", "UNDERLINE", "LOWERCASE", "UPPERCASE", "PROPERCASE"};
    public CommandMapHelper(string commandId)
    {
      CommandId = commandId;
      var tokens = commandId.Split('_');
      // Only ids with four underscore-separated parts that start with one of the listed verbs
      // qualify; any other id keeps CommandId unchanged and a count of 0.
      if (tokens.Length == 4  && _commandswithTokens.Contains(tokens[0]))
      {
        if (tokens[1] == "NEXT" || tokens[1] == "PREVIOUS")
        {
          if (tokens[3] == "TOKENS")
          {
            if (int.TryParse(tokens[2], out int i))
            {
              // Counts outside 1 to 10 leave the id as given with count 0, e.g.
              // SELECT_NEXT_11_TOKENS; SELECT_PREVIOUS_4_TOKENS becomes SELECT_PREVIOUS_N_TOKENS
              // with 4.
              if (i >= 1 && i <= 10)
              {
                CommandId = tokens[0] + "_" + tokens[1] + "_N_" + tokens[3];
                NumTokensToSelect = i;
              }
            }
            else
            {
              NumTokensToSelect = 0;
            }
          }
        }
      }
    }
  }
}
