/*
 * A button-mapping action that runs a built-in command, identified by a command id and an optional
 * parameter. Setting CommandId passes the raw id through CommandMapHelper. The raw form is kept
 * for the localized display name, and the normalized form plus the token count are used for
 * equality.
 */
using System;

namespace ApplicationControl.Core.ButtonMapping.Actions
{
  public class MapActionBuiltInCommand : MapActionBase
  {
    public const string BackwardCompatableType = "DesktopDictation.Shortcuts.ShortcutActionCommand";
    public string CommandId
    {
      get => _commandId;
      set
      {
        // The raw id is kept because DisplayName looks up the localized name by it, while the
        // normalized id maps every count to the same N key.
        OriginalCommandId = value;
        var commandMapHelper = new CommandMapHelper(value);
        _commandId = commandMapHelper.CommandId;
        NumTokensToSelect = commandMapHelper.NumTokensToSelect;
      }
    }

    private string _commandId = string.Empty;
    public string OriginalCommandId { get; private set; }
    public bool UseAudioMarkerForFieldCommands { get; }
    public int NumTokensToSelect { get; private set; }

    public string CommandParameter { get; set; }

    /// <summary>
    /// Parameterless construction leaves CommandId empty and OriginalCommandId null, and turns
    /// field-command audio markers on.
    /// </summary>
    public MapActionBuiltInCommand() 
    {
      NumTokensToSelect = 0;
      UseAudioMarkerForFieldCommands = true;
    }

    public MapActionBuiltInCommand(string commandId, string commandParameter)
      : this(commandId, commandParameter, true)
    { }

    public MapActionBuiltInCommand(string commandId, string commandParameter, bool useAudioMarkerForFieldCommands)
      : this()
    {
      CommandId = commandId;
      CommandParameter = commandParameter;
      UseAudioMarkerForFieldCommands = useAudioMarkerForFieldCommands;
    }

    public override string DisplayName
    {
      get
      {
        string resourceValue = ResourceManagement.Localization.Get("BuiltInCommands." + OriginalCommandId);
        if ( resourceValue == null )
        {
          if ( System.Diagnostics.Debugger.IsAttached ) System.Diagnostics.Debugger.Break();
          return OriginalCommandId;
        }

        resourceValue = resourceValue.Split('|')[0]; // take the first option, if there are possibly multiple options

        // The localized multi-word marker text is removed from the chosen option, and the result
        // is trimmed.
        var multiWordReplace = ResourceManagement.Localization.Get("ButtonMapping.Edit.Action.Command.BuiltInCommandMultiWord");
        return resourceValue.Replace(multiWordReplace, "").Trim();
      }
    }

    public override bool Equals(object other)
    {
      if ( other == null ) 
        return false;
      if ( !( other is MapActionBuiltInCommand ) ) 
        return false;

      MapActionBuiltInCommand otherBuiltInCommand = (MapActionBuiltInCommand) other;
      // Equality uses the normalized id, so SELECT_NEXT_2_TOKENS and SELECT_NEXT_5_TOKENS compare
      // equal when their parameters match; the audio-marker flag is not compared.
      return ( CommandId == otherBuiltInCommand.CommandId ) && ( CommandParameter == otherBuiltInCommand.CommandParameter );
    }
    
    public override int GetHashCode()
    {
      // When either part is null, the instance gets one fixed hash, which stays consistent with
      // Equals.
      if ( CommandId != null && CommandParameter != null )
        return CommandId.GetHashCode() ^ CommandParameter.GetHashCode();

      return DBNull.Value.GetHashCode();     
    }

    public override MapActionBase CloneDeep()
    {
      // A memberwise copy is enough here because every field is a string, int or bool.
      return (MapActionBuiltInCommand) MemberwiseClone();
    }
  }
}
