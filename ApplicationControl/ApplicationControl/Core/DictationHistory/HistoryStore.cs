using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

// Use settings instead of constants
using static DesktopDictation.Config.AppSettings;
using static DesktopDictation.Config.SettingKeys;

namespace ApplicationControl.Core.DictationHistory
{
  /// <summary>
  /// Contains a linked list for every control that has been updated in the application. This structure
  /// allows for the undo and redo commands to be applied to the control.
  /// </summary>
  public class HistoryStore
  {
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly List<ControlHistory> _controls;

    public HistoryStore()
    {
      _controls = new List<ControlHistory>();
    }
    /// <summary>
    /// Checks knowledge and application settings to determine whether the History store should be used.
    /// </summary>
    public static bool ShouldUseHistoryStore(IApplicationTextField appWindow)
    {
      // A null field gives a null usage, which falls through to the user setting.
      Usage? fdUndoUsage = appWindow?.IsFdUndoUsed;

      if (fdUndoUsage == Usage.No)
        return false; // Disable because app explicitly says so

      if (fdUndoUsage == Usage.Yes)
        return true; // Enable because app explicitly says so

      // When the app does not decide, the store is used only when the app-specific undo setting is
      // off. That setting defaults to true, so the store is off by default.
      return !Get(UseAppSpecificUndo, true); // If user sets don't use undo history, then disable
    }

    /// <summary>
    /// Adds a commit to the history of text edits.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <param name="text">The resulting text of the change.</param>
    /// <returns>Returns the latest edit for the given control.</returns>
    public Commit Commit(IApplicationTextField appTextField, string text)
    {
      // concurrency note
      // In order to access the ControlHistory in a thread-safe way the AddControl should be controlled with locks
      // The lock is not too granular in order to prevent the following:
      // Control A is created on thread 1; then lock is released before applying the actual commit. Control A is then located on thread 2 and commit is applied there successfully.
      // Next, the lock is released and thread 1 resumes, applying the commit for the second time.
      // However, the concurrency of this method is not an issue because Commit, Undo and Redo are supposed to be called from UI thread only

      ControlHistory controlHistory = FindControl(appTextField) ?? AddControl(appTextField);
      return controlHistory.AddCommit(appTextField, text);
    }

    /// <summary>
    /// Adds a skip commit to the history of text edits.  While processing undo and redo commands, this type of
    /// commit will get skipped, along with the commits that generated it.  A skip commit is useful for turning off
    /// the document route, but still allowing undo and redo.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <param name="reason">The reason for the skip commit.</param>
    /// <returns>Returns the latest edit for the given control.</returns>
    public Commit SkipCommit(IApplicationTextField appTextField, string reason)
    {
      // The first skip commit for a field creates its history, and that commit becomes its base
      // state.
      ControlHistory controlHistory = FindControl(appTextField) ?? AddControl(appTextField);
      return controlHistory.AddSkipCommit(appTextField, reason);
    }

    /// <summary>
    /// Attempts to find a control and apply the undo command.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <returns>Returns the latest edit for the given control or null if control is not found.</returns>
    public Commit Undo(IApplicationTextField appTextField)
    {
      ControlHistory controlHistory = FindControl(appTextField);
      if (controlHistory == null)
      {
        controlHistory = AddControl(appTextField);
        return null;
      }

      return controlHistory.Undo(appTextField);
    }

    /// <summary>
    /// Attempts to find a control and apply the redo command.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <returns>Returns the latest edit for the given control or null if control is not found.</returns>
    public Commit Redo(IApplicationTextField appTextField)
    {
      ControlHistory controlHistory = FindControl(appTextField);
      if (controlHistory == null)
      {
        controlHistory = AddControl(appTextField);
        return null;
      }

      return controlHistory.Redo(appTextField);
    }

    /// <summary>
    /// Gets the latest edit in the queue.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <returns>Returns the latest edit for the given control or null if control is not found.</returns>
    public Commit GetCommit(IApplicationTextField appTextField)
    {
      ControlHistory controlHistory = FindControl(appTextField);
      return controlHistory?.GetCommit(appTextField);
    }

    /// <summary>
    /// Gets the last initial inserted text, or empty string if it's unavailable.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <param name="dtp">Contains methods for analyzing text.</param>
    /// <returns>Returns the last sentence in the text field.  Will remove trailing punctuation; or empty string if it's unavailable.</returns>
    public string GetLastInsertedText(IApplicationTextField appTextField, DictationTextProcessing dtp)
    {
      ControlHistory controlHistory = FindControl(appTextField);
      if (controlHistory == null)
      {
        controlHistory = AddControl(appTextField);
        return string.Empty;
      }

      return controlHistory.GetLastInsertedText(appTextField, dtp);
    }

    /// <summary>
    /// Removes any control histories for the given ID.
    /// </summary>
    /// <param name="id">The application window ID.</param>
    public void RemoveControls(nint id)
    {
      // This drops every field history that belongs to the window, whatever its ControlId.
      var deleted = _controls.RemoveAll(c => c.Id == id);
      _log.Info($"removed {deleted} controls");
    }

    /// <summary>
    /// Adds a new control to the store.  Generally, this function is called when Tv3 detects the user is
    /// who is about to update a control for the first time (e.g. they are giving voice input into it).
    /// Tv3 must store the original state of the control before updates are applied to it.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    private ControlHistory AddControl(IApplicationTextField appTextField)
    {
      // Not all controls support UIA's AutomationIdProperty, in particular legacy applications,
      // Sublime and some Chrome content window controls use ClassNameProperty.
      //
      // Unfortunately, this has the side effect of allowing windows controls with multiple controlIds
      // (non-unique LegacyIAccessible windows elements) to overwrite existing history.
      // Because multiple controls can be in the undo/redo collection, we need to remove any duplicates.
      // If there is an existing control by id and controlId, remove it.
      var existing = FindControl(appTextField);
      if (existing != null)
      {
        _controls.Remove(existing);
      }

      // Add a new control because we aren't tracking it.
      _log.Info($"adding new control - id={appTextField.Id} controlId='{appTextField.ControlId}'");
      ControlHistory newControl = new ControlHistory(appTextField);
      _controls.Add(newControl);

      return newControl;
    }

    /// <summary>
    /// Searches the current controls for the specific control.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    private ControlHistory FindControl(IApplicationTextField appTextField)
    {
      return _controls.FirstOrDefault(c => c.Id == appTextField.Id && c.ControlId == appTextField.ControlId);
    }
  }
}
