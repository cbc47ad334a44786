/*
 * Rebuilds Macro objects, their application filters and their actions from a nested JSON layout: a
 * top-level list of arrays, where each array holds small objects that usually carry one property
 * each, keyed by property name. DeSerializeMacro walks those properties. It passes the "Action"
 * list to DeserializeAction, application lists to DeserializeMacroApplication and data sets to
 * DataSetDeSerialization. DeserializeAction reads a ClassFullName marker and sends the list to one
 * type-specific reader, recursing for sequences and turning legacy formatted-text and Word entries
 * into ActionText. The macro, application and action entry points each catch exceptions, log them
 * and return a replacement object that keeps the failing input; the type-specific readers have no
 * try block and rely on DeserializeAction to catch for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using ApplicationControl.Core.DataSets;
using ApplicationControl.Core.Scripts;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using FDScriptingContract;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ResourceManagement;

namespace ApplicationControl.Core.Macros
{
  public class MacroDeSerialization
  {
    /// <summary>
    /// Logger named after the declaring class; every catch block in this class writes here before
    /// returning its replacement object, and DeserializeLegacyWord logs here before returning null.
    /// </summary>
    private static readonly ILog _log =
      LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

    /// <summary>
    /// Because the target is a non-generic ArrayList, Newtonsoft leaves nested arrays and objects
    /// as JArray and JObject tokens, which is what the "as JArray" and "as JObject" tests in the
    /// other overload rely on. Malformed JSON throws from JsonConvert here, while the arguments are
    /// still being evaluated, so that error is not caught by the other overload's try block.
    /// </summary>
    public static Macro DeSerializeMacro( string json, ITextConversion textConversion, bool importing = false )
    {
      return DeSerializeMacro( JsonConvert.DeserializeObject<ArrayList>( json ), textConversion, importing );
    }

    /// <summary>
    /// Top-level items that are not arrays, and array items that are not objects, are skipped
    /// without error. When importing is true the serialized "Guid" is ignored, so the macro keeps
    /// the MacroID it received from new Macro().
    /// </summary>
    public static Macro DeSerializeMacro( ArrayList props, ITextConversion textConversion, bool importing = false )
    {
      try
      {
        Macro macro = new Macro();

        foreach ( var macroProp in props )
        {
          ArrayList lvl2 = ( macroProp as JArray )?.ToArrayList();

          if ( lvl2 == null ) continue;
          foreach ( var lvl2prop in lvl2 )
          {
            var prop = ( lvl2prop as JObject )?.ToDictionary();
            if ( prop == null ) continue;

            // The Guid test stands outside the else-if chain below, so an object holding "Guid"
            // plus another key sets both. For all other keys, only the first match in chain order
            // is applied; an object with both "SpokenForm" and "Description" sets only SpokenForm.
            if ( prop.ContainsKey( "Guid" ) && !importing )
            {
              // new Guid(string) throws on a badly formed value, which lands in the catch below
              // and turns the whole macro into the error replacement.
              macro.MacroID = new Guid( (string) prop[ "Guid" ] );
            }

            if ( prop.ContainsKey( "DisplayForm" ) )
            {
              macro.DisplayForm = (string) prop[ "DisplayForm" ];
            }
            else if ( prop.ContainsKey( "SpokenForm" ) )
            {
              macro.SpokenForm = (string) prop[ "SpokenForm" ];
            }
            else if ( prop.ContainsKey( "Description" ) )
            {
              macro.Description = (string) prop[ "Description" ];
            }
            // Sanitize the text because a non-breaking space can disguise the grammar as an unrecognized one.
            // Only sanitize text that came from a JSON serialization because there it IS an invalid character.
            else if ( prop.ContainsKey( "Grammar" ) )
            {
              // The null-conditional call leaves a null Grammar as null instead of throwing.
              macro.Grammar = ( (string) prop[ "Grammar" ] )?.Replace( '\u00A0', ' ' );
            }
            else if ( prop.ContainsKey( "Action" ) )
            {
              ArrayList actionProps = ( (JArray) prop[ "Action" ] ).ToArrayList();
              // DeserializeAction catches its own errors, so a broken action normally becomes an
              // ActionFailed inside an otherwise loaded macro. Only the JArray cast on this line
              // can throw into this method's catch, when "Action" holds something other than an
              // array.
              macro.Action = DeserializeAction( actionProps, textConversion );
            }
            else if ( prop.ContainsKey( "DoNotRequirePauses" ) )
            {
              // The value is unboxed as bool here and in the other flag branches, so a value of
              // any other type throws and the whole macro becomes the error replacement.
              macro.DoNotRequirePauses = (bool) prop[ "DoNotRequirePauses" ];
            }
            else if ( prop.ContainsKey( "RemoteExecutionEnabled" ) )
            {
              macro.RemoteExecutionEnabled = (bool) prop[ "RemoteExecutionEnabled" ];
            }
            else if ( prop.ContainsKey( "DataSets" ) )
            {
              // The foreach casts each entry to JObject, so an entry that is not an object fails
              // the whole macro. Data sets are appended to DataSetsUsed in document order.
              foreach ( JObject dataSetCollection in( (JArray) prop[ "DataSets" ] ).ToArrayList() )
              {
                macro.DataSetsUsed.Add( DataSetDeSerialization.DeserializeDataSet( dataSetCollection.ToDictionary() ) );
              }
            }
            else if ( prop.ContainsKey( "WindowNames" ) )
            {
              ArrayList windowNames = ( prop[ "WindowNames" ] as JArray ).ToArrayList();
              // An empty list leaves WindowNames as Macro initialises it. Cast<string> throws on
              // any element that is not a string.
              if ( windowNames != null && windowNames.Count != 0 )
              {
                macro.WindowNames = windowNames.Cast<string>().ToList();
              }
            }
            else if ( prop.ContainsKey( "Applications" ) )
            {
              ArrayList appsArray = ( prop[ "Applications" ] as JArray ).ToArrayList();
              if ( appsArray != null && appsArray.Count != 0 )
              {
                macro.Applications = new List<MacroApplication>();
                // Each application arrives as its own array. An element that is not an array
                // throws on the foreach cast and fails the macro. A malformed application array
                // instead comes back from DeserializeMacroApplication as a replacement with a
                // generated Id, and the rest of the macro still loads.
                foreach ( JArray app in appsArray )
                {
                  macro.Applications.Add( DeserializeMacroApplication( app.ToArrayList() ) );
                }
              }
            }
            else if (prop.ContainsKey("ApplicationsBlacklist"))
            {
              ArrayList appBlacklistArray = (prop["ApplicationsBlacklist"] as JArray).ToArrayList();
              // Same handling as "Applications", filling ApplicationsBlacklist; an empty list
              // leaves that property as Macro initialises it.
              if (appBlacklistArray != null && appBlacklistArray.Count != 0)
              {
                macro.ApplicationsBlacklist = new List<MacroApplication>();
                foreach (JArray app in appBlacklistArray)
                {
                  macro.ApplicationsBlacklist.Add(DeserializeMacroApplication(app.ToArrayList()));
                }
              }
            }
            else if ( prop.ContainsKey( "AvailableWithGroup" ) )
            {
              macro.AvailabilityFromGroup = (bool) prop[ "AvailableWithGroup" ];
            }
            else if ( prop.ContainsKey( "IsHidden" ) )
            {
              macro.IsHidden = (bool) prop[ "IsHidden" ];
            }
            else if ( prop.ContainsKey( "AvailableOnMobile" ) )
            {
              // The "AvailableOnMobile" value is stored in
              // TemporayDesiralizationForAvailableOnMobile rather than in a property of the same
              // name. The separate "AvailableOnMobileWasMigrated" flag is read in the next branch.
              macro.TemporayDesiralizationForAvailableOnMobile = (bool) prop[ "AvailableOnMobile" ];
            }
            else if ( prop.ContainsKey( "AvailableOnMobileWasMigrated" ) )
            {
              macro.AvailableOnMobileWasMigrated = (bool)prop[ "AvailableOnMobileWasMigrated" ];
            }
            else if ( prop.ContainsKey( "Variables" ) )
            {
              Dictionary<string, object> variableProperties = ( prop[ "Variables" ] as JObject ).ToDictionary();
              foreach ( string key in variableProperties.Keys )
              {
                // Values are taken with "as string", so a variable whose stored value is not a
                // string object gets null instead of throwing.
                macro.Variables.Add( key, variableProperties[ key ] as string );
              }
            }
          }
        }

        return macro;
      }
      catch ( Exception e )
      {
        // Any exception from the property handling above ends here. The error is logged and a
        // replacement macro is returned: its display text is localized, FailingJson holds the raw
        // props, and its action is an ActionFailed built from the same props, so the input is not
        // lost.
        _log.Error( e );
        return new Macro
        {
          FailingJson = props,
          DisplayForm = Localization.Get( "Macros.Group.Error.UnavailableCommandInGroup" ),
          Action = new ActionFailed( props )
        };
      }
    }

    /// <summary>
    /// Reads the same nested layout as a macro, with keys prefixed "Application.". Each object goes
    /// through the else-if chain, so only its first matching key is applied.
    /// </summary>
    public static MacroApplication DeserializeMacroApplication( ArrayList props )
    {
      try
      {
        MacroApplication app = new MacroApplication();

        foreach ( var lvl1item in props )
        {
          var lvl2 = ( lvl1item as JArray )?.ToArrayList();
          if ( lvl2 == null ) continue;
          foreach ( var lvl2item in lvl2 )
          {
            var lvl3 = ( lvl2item as JObject )?.ToDictionary();
            if ( lvl3 == null ) continue;
            if ( lvl3.ContainsKey( "Application.Id" ) )
            {
              app.Id = (string) lvl3[ "Application.Id" ];
            }
            else if ( lvl3.ContainsKey( "Application.DisplayText" ) )
            {
              app.DisplayText = (string) lvl3[ "Application.DisplayText" ];
            }
            else if ( lvl3.ContainsKey( "Application.IsMobile" ) )
            {
              app.IsMobile = (bool) lvl3[ "Application.IsMobile" ];
            }
            else if ( lvl3.ContainsKey( "Application.ProcessNames" ) )
            {
              ArrayList processNamesArray = ( lvl3[ "Application.ProcessNames" ] as JArray ).ToArrayList();
              if ( processNamesArray != null )
              {
                // ArrayList.ToArray(typeof(string)) throws InvalidCastException when any element
                // is not a string, which sends control to the catch below. WindowTitles is copied
                // the same way.
                app.ProcessNames = processNamesArray.ToArray( typeof( string ) ) as string[];
              }
            }
            else if ( lvl3.ContainsKey( "Application.WindowTitles" ) )
            {
              ArrayList windowTitlesArray = ( lvl3[ "Application.WindowTitles" ] as JArray ).ToArrayList();
              if ( windowTitlesArray != null )
              {
                app.WindowTitles = windowTitlesArray.ToArray( typeof( string ) ) as string[];
              }
            }
          }
        }

        return app;
      }
      catch ( Exception e )
      {
        // Random.Next gives a non-negative suffix, for example "DeserializationFailed123456", so
        // failed applications in one list are unlikely to share an Id. FailingJson keeps the input
        // that could not be read.
        _log.Error( "deserialization failed", e );
        return new MacroApplication
        {
          FailingJson = props,
          Id = "DeserializationFailed" + new Random().Next().ToString()
        };
      }
    }

    /// <summary>
    /// An action is a list that mixes one object carrying "ClassFullName" with arrays of property
    /// objects. Only top-level JObjects are searched, and the first ClassFullName found wins. The
    /// type readers below skip that object because it is not an array.
    /// </summary>
    public static IMacroAction DeserializeAction( ArrayList props, ITextConversion textConversion )
    {
      try
      {
        string classFullName = string.Empty;
        foreach ( var item in props.OfType<JObject>().Select( o => o.ToDictionary() ) )
        {
          if ( item.ContainsKey( "ClassFullName" ) )
          {
            classFullName = (string) item[ "ClassFullName" ];
            break;
          }
        }

        // Dispatch is by suffix, so any namespace before the class name is ignored:
        // "Some.Namespace.ActionWait" and plain "ActionWait" both reach DeserializeWait. If no
        // ClassFullName was found the name stays empty, no EndsWith test matches, and the method
        // logs and returns ActionFailed.
        if ( classFullName.EndsWith( typeof( ActionBuiltInCommand ).Name ) )
        {
          return DeserializeBuiltInCommand( props );
        }
        if ( classFullName.EndsWith( typeof( ActionComment ).Name ) )
        {
          return DeserializeComment( props );
        }
        // These legacy formatted-text names are matched by literal strings and come back as a new
        // ActionText rather than as their own type.
        if ( classFullName.EndsWith( "ActionFormattedText_Legacy" ) ||
             classFullName.EndsWith( "RtfFormattedText_Legacy" ) ||
             classFullName.EndsWith( "RtfFormattedText" ) )
        {
          return DeserializeLegacyRtf( props, textConversion );
        }
        if ( classFullName.EndsWith( typeof( ActionFunction ).Name ) )
        {
          return DeserializeFunction( props );
        }

        // Both the legacy insert-text class name and plain "ActionInsertText" are read into
        // ActionInsertText_Legacy.
        if ( classFullName.EndsWith( typeof( ActionInsertText_Legacy ).Name ) ||
             classFullName.EndsWith( "ActionInsertText" ) )
        {
          return DeserializeLegacyText( props );
        }

        if ( classFullName.EndsWith( typeof( ActionMenu ).Name ) )
        {
          return DeserializeMenu( props );
        }

        if ( classFullName.EndsWith( typeof( ActionMouse ).Name ) )
        {
          return DeserializeMouse( props );
        }

        if ( classFullName.EndsWith( typeof( ActionPressKeys ).Name ) )
        {
          return DeserializePressKeys( props );
        }

        if ( classFullName.EndsWith( typeof( ActionScript ).Name ) )
        {
          return DeserializeScript( props );
        }

        if ( classFullName.EndsWith( typeof( ActionSequence ).Name ) )
        {
          return DeserializeSequence( props, textConversion );
        }

        if ( classFullName.EndsWith( typeof( ActionText ).Name ) )
        {
          return DeserializeText( props );
        }

        if ( classFullName.EndsWith( typeof( ActionWait ).Name ) )
        {
          return DeserializeWait( props );
        }

        if ( classFullName.EndsWith( typeof( ActionWindow ).Name ) )
        {
          return DeserializeWindow( props );
        }

        // Legacy Word entries also become ActionText. DeserializeLegacyWord returns null for an
        // unrecognised serialization method, and that null is passed to the caller instead of an
        // ActionFailed.
        if ( classFullName.EndsWith( typeof( ActionWordMacro_Legacy ).Name ) ||
             classFullName.EndsWith( "ActionWordMacro" ) )
        {
          return DeserializeLegacyWord( props, textConversion );
        }

        _log.Error( "unknown action type: " + classFullName );
        return new ActionFailed( props );
      }
      catch ( Exception e )
      {
        // Exceptions from every type reader end here, including failed casts, enum and number
        // parses, and recursive sequence reads. The result is an ActionFailed holding the raw
        // props, so one bad action does not abort the macro that contains it.
        _log.Error( "Deserialization failed", e );
        return new ActionFailed( props );
      }
    }

    /// <summary>
    /// None of the readers from here down has a try block; an exception goes up to
    /// DeserializeAction, which turns it into ActionFailed, and callers that use them directly see
    /// the exception. The "CommandText" key fills CommandParameter. The parameter fields use "as
    /// string", so a value that is not a string becomes null rather than throwing.
    /// </summary>
    public static ActionBuiltInCommand DeserializeBuiltInCommand( ArrayList props )
    {
      ActionBuiltInCommand action = new ActionBuiltInCommand();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          if ( lvl3.ContainsKey( "CommandId" ) )
          {
            action.CommandId = (string) lvl3[ "CommandId" ];
          }
          else if ( lvl3.ContainsKey( "CommandText" ) )
          {
            action.CommandParameter = lvl3[ "CommandText" ] as string;
          }
          else if ( lvl3.ContainsKey( "ParameterName" ) )
          {
            action.ParameterName = lvl3[ "ParameterName" ] as string;
          }
          else if ( lvl3.ContainsKey( "ParameterValue" ) )
          {
            action.ParameterValue = lvl3[ "ParameterValue" ] as string;
          }
        }
      }

      return action;
    }

    /// <summary>
    /// When several "Comment" entries appear, the last one read is kept.
    /// </summary>
    public static ActionComment DeserializeComment( ArrayList props )
    {
      ActionComment action = new ActionComment();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          if ( lvl3.ContainsKey( "Comment" ) )
          {
            action.Comment = (string) lvl3[ "Comment" ];
          }
        }
      }

      return action;
    }

    /// <summary>
    /// Uses the same one-key-per-object chain as the other readers. ParameterName and
    /// ParameterValue appear in most action types and are always read with "as string".
    /// </summary>
    public static ActionFunction DeserializeFunction( ArrayList props )
    {
      ActionFunction action = new ActionFunction();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          if ( lvl3.ContainsKey( "FunctionName" ) )
          {
            action.FunctionName = (string) lvl3[ "FunctionName" ];
          }
          else if ( lvl3.ContainsKey( "ParameterName" ) )
          {
            action.ParameterName = lvl3[ "ParameterName" ] as string;
          }
          else if ( lvl3.ContainsKey( "ParameterValue" ) )
          {
            action.ParameterValue = lvl3[ "ParameterValue" ] as string;
          }
        }
      }

      return action;
    }

    /// <summary>
    /// Fills the legacy insert-text action from "Text" plus the shared parameter keys; later values
    /// overwrite earlier ones.
    /// </summary>
    public static ActionInsertText_Legacy DeserializeLegacyText( ArrayList props )
    {
      ActionInsertText_Legacy action = new ActionInsertText_Legacy();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          if ( lvl3.ContainsKey( "Text" ) )
          {
            action.Text = (string) lvl3[ "Text" ];
          }
          else if ( lvl3.ContainsKey( "ParameterName" ) )
          {
            action.ParameterName = lvl3[ "ParameterName" ] as string;
          }
          else if ( lvl3.ContainsKey( "ParameterValue" ) )
          {
            action.ParameterValue = lvl3[ "ParameterValue" ] as string;
          }
        }
      }

      return action;
    }

    /// <summary>
    /// SelectMenuItems is stored as the single string it was serialized as.
    /// </summary>
    public static ActionMenu DeserializeMenu( ArrayList props )
    {
      ActionMenu action = new ActionMenu();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          if ( lvl3.ContainsKey( "SelectMenuItems" ) )
          {
            action.SelectMenuItems = (string) lvl3[ "SelectMenuItems" ];
          }
          else if ( lvl3.ContainsKey( "ParameterName" ) )
          {
            action.ParameterName = lvl3[ "ParameterName" ] as string;
          }
          else if ( lvl3.ContainsKey( "ParameterValue" ) )
          {
            action.ParameterValue = lvl3[ "ParameterValue" ] as string;
          }
        }
      }

      return action;
    }

    public static ActionMouse DeserializeMouse( ArrayList props )
    {
      ActionMouse action = new ActionMouse();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          if ( lvl3.ContainsKey( "Type" ) )
          {
            // Type and Origin are parsed by enum member name with the case-sensitive Enum.Parse
            // overload. An unknown name throws, and DeserializeAction turns that into
            // ActionFailed.
            action.Type = (MouseActionType) Enum.Parse( typeof( MouseActionType ), (string) lvl3[ "Type" ] );
          }
          else if ( lvl3.ContainsKey( "X" ) )
          {
            // X and Y go through ToString and float.Parse, which uses the current culture's number
            // format. The window sizes use int.Parse, so a fractional value such as "12.5" in a
            // width field throws.
            action.X = float.Parse( lvl3[ "X" ].ToString() );
          }
          else if ( lvl3.ContainsKey( "Y" ) )
          {
            action.Y = float.Parse( lvl3[ "Y" ].ToString() );
          }
          else if ( lvl3.ContainsKey( "OriginalWindowWidth" ) )
          {
            action.OriginalWindowWidth = int.Parse( lvl3[ "OriginalWindowWidth" ].ToString() );
          }
          else if ( lvl3.ContainsKey( "OriginalWindowHeight" ) )
          {
            action.OriginalWindowHeight = int.Parse( lvl3[ "OriginalWindowHeight" ].ToString() );
          }
          else if ( lvl3.ContainsKey( "Origin" ) )
          {
            action.Origin = (CoordinatesOrigin) Enum.Parse( typeof( CoordinatesOrigin ), (string) lvl3[ "Origin" ] );
          }
          else if ( lvl3.ContainsKey( "ParameterName" ) )
          {
            action.ParameterName = lvl3[ "ParameterName" ] as string;
          }
          else if ( lvl3.ContainsKey( "ParameterValue" ) )
          {
            action.ParameterValue = lvl3[ "ParameterValue" ] as string;
          }
        }
      }

      return action;
    }

    public static ActionPressKeys DeserializePressKeys( ArrayList props )
    {
      ActionPressKeys action = new ActionPressKeys();
      // Keys starts as an empty list, so an action without any key arrays ends with zero keys
      // rather than null.
      action.Keys = new List<FdKey>();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();

          // Each property item is either a nested array of key names or a property object; the
          // array test runs first.
          ArrayList lvl4 = ( lvl2item as JArray )?.ToArrayList();
          if ( lvl4 != null )
          {
            TypeConverter keyConverter = new FdKeyConverter();
            // The foreach casts each element to string, so a non-string element throws. Each name
            // becomes an FdKey through FdKeyConverter and is appended, so several arrays build one
            // list in document order; an array of two names adds two keys.
            foreach ( string keyName in lvl4 )
            {
              FdKey key = (FdKey) keyConverter.ConvertFromString( keyName );
              action.Keys.Add( key );
            }
          }
          else if ( lvl3 != null )
          {
            if ( lvl3.ContainsKey( "ParameterName" ) )
            {
              action.ParameterName = lvl3[ "ParameterName" ] as string;
            }
            else if ( lvl3.ContainsKey( "ParameterValue" ) )
            {
              action.ParameterValue = lvl3[ "ParameterValue" ] as string;
            }
          }
        }
      }

      return action;
    }

    public static ActionScript DeserializeScript( ArrayList props )
    {
      // The action is built with a null constructor argument. Script is filled from the nested
      // array through ScriptSerialization.GetObjectFromJson, and if several arrays appear, the
      // last one sets Script.
      ActionScript action = new ActionScript( null );

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();

          ArrayList lvl4 = ( lvl2item as JArray )?.ToArrayList();
          if ( lvl4 != null )
          {
            action.Script = ScriptSerialization.GetObjectFromJson( lvl4 );
          }
          else if ( lvl3 != null )
          {
            if ( lvl3.ContainsKey( "ParameterName" ) )
            {
              action.ParameterName = lvl3[ "ParameterName" ] as string;
            }
            else if ( lvl3.ContainsKey( "ParameterValue" ) )
            {
              action.ParameterValue = lvl3[ "ParameterValue" ] as string;
            }
          }
        }
      }

      return action;
    }

    public static ActionSequence DeserializeSequence( ArrayList props, ITextConversion textConversion )
    {
      ActionSequence action = new ActionSequence();
      action.Actions = new List<IMacroAction>();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;

        // The expected layout is [ {ClassFullName}, [ [ actionA, actionB ] ] ], and only the first
        // element of each array is read. An empty array at that position throws on lvl2[0], and
        // the whole sequence becomes ActionFailed.
        foreach ( var actionSequenceList in ( (JArray) lvl2[ 0 ] ).ToArrayList() )
        {
          // Each inner action goes back through DeserializeAction, so sequences can nest. A broken
          // inner action becomes an ActionFailed entry without failing the sequence around it.
          IMacroAction innerAction = DeserializeAction( ( (JArray) actionSequenceList ).ToArrayList(), textConversion );
          action.Actions.Add( innerAction );
        }
      }

      return action;
    }

    public static ActionText DeserializeText( ArrayList props )
    {
      ActionText action = new ActionText();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          // Unlike the other readers, this one visits every key of each object, so one object can
          // set several fields. Keys it does not know are kept in UnknownProperties as key/value
          // pairs.
          foreach ( var prop in lvl3 )
          {
            switch ( prop.Key )
            {
              case "PlainText":
                action.PlainText = (string) lvl3[ prop.Key ];
                break;
              case "RtfText":
                action.RtfText = (string) lvl3[ prop.Key ];
                break;
              case "Format":
                // The stored value is a numeric code that DeserializeFormatType maps; "2" gives
                // Rtf.
                action.Format = DeserializeFormatType( int.Parse( lvl3[ prop.Key ].ToString() ) );
                break;

              case "ParameterName":
                action.ParameterName = (string) lvl3[ prop.Key ];
                break;

              case "ParameterValue":
                action.ParameterValue = (string) lvl3[ prop.Key ];
                break;

              default:
                action.UnknownProperties.Add( prop );
                break;
            }
          }
        }
      }

      return action;
    }

    /// <summary>
    /// Independent if statements replace the usual else-if chain, so one object may carry several
    /// settings at once. "TimeInSec" fills TimeInSecondsForWindow and "WindowTitle" fills
    /// WindowTitles.
    /// </summary>
    public static ActionWait DeserializeWait( ArrayList props )
    {
      ActionWait action = new ActionWait();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          if ( lvl3.ContainsKey( "TimeInMs" ) )
          {
            action.TimeInMilliseconds = int.Parse( lvl3[ "TimeInMs" ].ToString() );
          }

          if ( lvl3.ContainsKey( "TimeInSec" ) )
          {
            action.TimeInSecondsForWindow = int.Parse( lvl3[ "TimeInSec" ].ToString() );
          }

          if ( lvl3.ContainsKey( "WindowTitle" ) )
          {
            action.WindowTitles = (string) lvl3[ "WindowTitle" ];
          }

          if ( lvl3.ContainsKey( "FailWhenWindowNotFound" ) )
          {
            action.FailWhenWindowNotFound = (bool) lvl3[ "FailWhenWindowNotFound" ];
          }

          if ( lvl3.ContainsKey( "Type" ) )
          {
            // The value is unboxed as long, so any other boxed type throws. Enum.ToObject accepts
            // any number without checking that it is a defined DelayType member.
            action.Type = (DelayType) Enum.ToObject( typeof( DelayType ), (long) lvl3[ "Type" ] );
          }

          if ( lvl3.ContainsKey( "ParameterName" ) )
          {
            action.ParameterName = lvl3[ "ParameterName" ] as string;
          }

          if ( lvl3.ContainsKey( "ParameterValue" ) )
          {
            action.ParameterValue = lvl3[ "ParameterValue" ] as string;
          }
        }
      }

      return action;
    }

    public static ActionWindow DeserializeWindow( ArrayList props )
    {
      ActionWindow action = new ActionWindow();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          if ( lvl3.ContainsKey( "Type" ) )
          {
            // Type is parsed by member name, so an unknown name throws and becomes ActionFailed in
            // DeserializeAction.
            action.Type = (WindowActionType) Enum.Parse( typeof( WindowActionType ), (string) lvl3[ "Type" ] );
          }
          else if ( lvl3.ContainsKey( "WindowTitle" ) )
          {
            action.WindowTitle = (string) lvl3[ "WindowTitle" ];
          }
          else if ( lvl3.ContainsKey( "ParameterName" ) )
          {
            action.ParameterName = lvl3[ "ParameterName" ] as string;
          }
          else if ( lvl3.ContainsKey( "ParameterValue" ) )
          {
            action.ParameterValue = lvl3[ "ParameterValue" ] as string;
          }
        }
      }

      return action;
    }

    /// <summary>
    /// The legacy object only holds SerializedData, and the last "SerializedData" value read wins.
    /// The result is a new ActionText rather than the legacy type.
    /// </summary>
    public static ActionText DeserializeLegacyRtf( ArrayList props, ITextConversion textConversion )
    {
      ActionFormattedText_Legacy legacyAction = new ActionFormattedText_Legacy();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 != null && lvl3.ContainsKey( "SerializedData" ) )
          {
            legacyAction.SerializedData = (string) lvl3[ "SerializedData" ];
          }
        }
      }

      ActionText text = new ActionText();

      string serializedData = legacyAction.SerializedData;
      text.RtfText = CompresssionUtils.DeCompress( serializedData );
      // PlainText is derived from RtfText, so the decompression on the line above must run first.
      text.PlainText = textConversion.ConvertRtfToPlainText( text.RtfText );
      text.Format = ActionText.FormatType.Rtf;

      return text;
    }

    public static ActionText DeserializeLegacyWord( ArrayList props, ITextConversion textConversion )
    {
      ActionWordMacro_Legacy legacyAction = new ActionWordMacro_Legacy();

      foreach ( var lvl1item in props )
      {
        ArrayList lvl2 = ( lvl1item as JArray )?.ToArrayList();
        if ( lvl2 == null ) continue;
        foreach ( var lvl2item in lvl2 )
        {
          var lvl3 = ( lvl2item as JObject )?.ToDictionary();
          if ( lvl3 == null ) continue;
          if ( lvl3.ContainsKey( "SerializedMacroData" ) )
          {
            // The base64 text is decoded to bytes and read as UTF-8. A string that is not valid
            // base64 throws FormatException, which DeserializeAction turns into ActionFailed.
            byte[] base64EncodedBytes = Convert.FromBase64String( (string) lvl3[ "SerializedMacroData" ] );
            legacyAction.SerializedData = Encoding.UTF8.GetString( base64EncodedBytes );
          }
          else if ( lvl3.ContainsKey( "SerializationMethod" ) )
          {
            legacyAction.DataSerializationMethod = GetSerializationMethodFrom( (string) lvl3[ "SerializationMethod" ] );
          }
        }
      }

      ActionText textAction = new ActionText();

      // Each stored form keeps its source text and derives the other. TextOnly keeps plain text
      // and builds RTF from it; Rtf keeps the RTF and derives plain text; CompressedRtf
      // decompresses first. Format records which of the two was the source.
      if ( legacyAction.DataSerializationMethod == ActionWordMacro_Legacy.SerializationMethod.TextOnly )
      {
        textAction.PlainText = legacyAction.SerializedData;
        textAction.RtfText = textConversion.ConvertPlainTextToRtf( legacyAction.SerializedData );
        textAction.Format = ActionText.FormatType.Text;
      }
      else if ( legacyAction.DataSerializationMethod == ActionWordMacro_Legacy.SerializationMethod.Rtf )
      {
        textAction.PlainText = textConversion.ConvertRtfToPlainText( legacyAction.SerializedData );
        textAction.RtfText = legacyAction.SerializedData;
        textAction.Format = ActionText.FormatType.Rtf;
      }
      else if ( legacyAction.DataSerializationMethod == ActionWordMacro_Legacy.SerializationMethod.CompressedRtf )
      {
        string rtfText = CompresssionUtils.DeCompress( legacyAction.SerializedData );
        textAction.PlainText = textConversion.ConvertRtfToPlainText( rtfText );
        textAction.RtfText = rtfText;
        textAction.Format = ActionText.FormatType.Rtf;
      }
      else
      {
        // Any other method, including DataSerializationMethodNotSet from an unmatched name, is
        // logged and yields null rather than ActionFailed.
        _log.Error( "Cannot upgrade this unknown/corrupt Word macro action" );
        return null;
      }

      return textAction;
    }

    /// <summary>
    /// Maps numeric codes: 1 gives Text, 2 gives Rtf, and any other value, such as 0 or 7, gives
    /// NoFormatting.
    /// </summary>
    private static ActionText.FormatType DeserializeFormatType( int format )
    {
      switch ( format )
      {
        case 1:
          return ActionText.FormatType.Text;
        case 2:
          return ActionText.FormatType.Rtf;
        default:
          return ActionText.FormatType.NoFormatting;
      }
    }

    /// <summary>
    /// Compares the input with each member's ToString name, ignoring case under the current
    /// culture. "compressedrtf" gives CompressedRtf, while a name matching none, such as "zip",
    /// leaves DataSerializationMethodNotSet. A null input throws from the Equals call, and
    /// DeserializeAction catches it.
    /// </summary>
    private static ActionWordMacro_Legacy.SerializationMethod GetSerializationMethodFrom( string serializationMethod )
    {
      ActionWordMacro_Legacy.SerializationMethod method =
        ActionWordMacro_Legacy.SerializationMethod.DataSerializationMethodNotSet;
      if ( serializationMethod.Equals( ActionWordMacro_Legacy.SerializationMethod.Rtf.ToString(),
             StringComparison.CurrentCultureIgnoreCase ) )
      {
        method = ActionWordMacro_Legacy.SerializationMethod.Rtf;
      }
      else if ( serializationMethod.Equals( ActionWordMacro_Legacy.SerializationMethod.CompressedRtf.ToString(),
                  StringComparison.CurrentCultureIgnoreCase ) )
      {
        method = ActionWordMacro_Legacy.SerializationMethod.CompressedRtf;
      }
      else if ( serializationMethod.Equals( ActionWordMacro_Legacy.SerializationMethod.TextOnly.ToString(),
                  StringComparison.CurrentCultureIgnoreCase ) )
      {
        method = ActionWordMacro_Legacy.SerializationMethod.TextOnly;
      }

      return method;
    }
  }
}
