using ApplicationInterfaceLib.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TextUtil = ApplicationInterfaceLib.Core.TextUtil;
using Range = ApplicationInterfaceLib.Core.Range;

namespace ApplicationControl.Core.DictationHistory
{
  /// <summary>
  /// Keeps one field's undo and redo history as a linked list of commits. The newest commit sits at
  /// the front of the list and _head marks the current state, so Next moves back in time and
  /// Previous moves forward.
  /// </summary>
  public class ControlHistory
  {
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly nint _id;
    private readonly string _controlId; // Not all controls support AutomationIdProperty, in particular legacy applications or Sublime use ClassNameProperty 
    /// <summary>
    /// AddCommit puts new nodes in front of _head with AddBefore, so First is the newest commit and
    /// Last is the oldest, normally the field's starting state.
    /// </summary>
    private readonly LinkedList<Commit> _history; // head is the head of history
    private LinkedListNode<Commit> _head;

    public nint Id { get { return _id; } }
    public string ControlId { get { return _controlId; } }

    public ControlHistory(IApplicationTextField appTextField)
    {
      _id = appTextField.Id;
      _controlId = appTextField.ControlId;
      _history = new LinkedList<Commit>();
      _head = null;
    }

    /// <summary>
    /// Adds a commit to the history of text edits.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <param name="text">The text of the command.</param>
    public Commit AddCommit(IApplicationTextField appTextField, string text)
    {
      // Each history belongs to one Id and ControlId pair. Passing a different field would patch
      // its text from another field's commits, so the call throws instead.
      if (appTextField.Id != _id || appTextField.ControlId != _controlId)
      {
        throw new InvalidOperationException("Cannot add commit for a different control");
      }

      Commit newCommit = new Commit(text);
      return AddCommit(appTextField, newCommit);  
    }

    /// <summary>
    /// Adds a skip commit to the history of text edits.  While processing undo and redo commands, this type of
    /// commit will get skipped, along with the commits that generated it.  A skip commit is useful for turning off
    /// the document route, but still allowing undo and redo.
    /// </summary>
    public Commit AddSkipCommit(IApplicationTextField appTextField, string reason)
    {
      if (appTextField.Id != _id || appTextField.ControlId != _controlId)
      {
        throw new InvalidOperationException("Cannot add skip commit for a different control");
      }

      // A skip commit keeps the current text, so the duplicate check in AddCommit compares equal
      // text. On an empty history it starts from empty text.
      string currentControlText = _head != null ? _head.Value.Text : "";
      Commit newCommit = new Commit(currentControlText, reason);
      return AddCommit(appTextField, newCommit);
    }

    /// <summary>
    /// Undoes a user's editing steps by rewinding a linked list structure of text edits.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <returns>Returns a commit object with the text of the control after applying the changes.</returns>
    public Commit Undo(IApplicationTextField appTextField)
    {
      if (appTextField.Id != _id || appTextField.ControlId != _controlId)
      {
        throw new InvalidOperationException("Cannot undo for a different control");
      }

      // Undo needs an older commit behind _head. With zero or one commit there is nothing to roll
      // back to, so the method returns null.
      if (_head == null || _head.Next == null)
      {
        _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' - reached end of linkedlist, no more commits to undo");
        return null;
      }

      //
      // There will always be at least two edits in the history -
      //
      bool commitSkipped = _head.Value.IsSkipCommit(out string reason);
      if (commitSkipped)
      {
        // Skip commits only move _head back. The field text is not patched, so the caret stays
        // where it is.
        _head = _head.Next;

        // Do not move the cursor for skipped commits, simply keep the caret where it is.
      }
      else
      {
        var replaceAllTextWhenRemovingAllFields = DesktopDictation.Config.AppSettings.Get(DesktopDictation.Config.SettingKeys.ReplaceAllTextWhenRemovingAllFields, false);
        // The diff runs from the current text to the older text, and Patch replays it against the
        // live control.
        List<SelsaLia.Core.DictationHistory.Diff> changes = Commit.Compare(_head.Value, _head.Next.Value, replaceAllTextWhenRemovingAllFields);
        // _head moves only when Patch reports success, so the history never runs ahead of the
        // control's contents.
        if (Patch(appTextField, changes))
        {
          _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' from='{TextUtil.EscapeCRLF(_head.Value.Text)}' to='{TextUtil.EscapeCRLF(_head.Next.Value.Text)}'");
          _head = _head.Next;
        }
      }

      _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' text='{TextUtil.EscapeCRLF(_head.Value.Text)}'");
      if (commitSkipped)
      {
        _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' - commit skipped - reason='{reason}'");
      }

      return _head.Value;
    }

    /// <summary>
    /// Redoes a user's editing steps by reversing the linked list of commits.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <returns>Returns a commit object with the text of the control after applying the changes.</returns>
    public Commit Redo(IApplicationTextField appTextField)
    {
      if (appTextField.Id != _id || appTextField.ControlId != _controlId)
      {
        throw new InvalidOperationException("Cannot redo for a different control");
      }

      // Redo needs a newer commit in front of _head. When _head is at the front there is nothing
      // to redo, so the method returns null.
      if (_head == null || _head.Previous == null)
      {
        _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' - reached start of linkedlist, no more commits to redo");
        return null;
      }

      //
      // Skip the commit if it is one of our internal grammars.
      //
      bool commitSkipped = _head.Previous.Value.IsSkipCommit(out string reason);
      if (commitSkipped)
      {
        _head = _head.Previous;
        _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' - commit skipped - reason='{reason}'");

        // Do not move the cursor for skipped commits, simply keep the caret where it is.
        return _head.Value;
      }

      var replaceAllTextWhenRemovingAllFields = DesktopDictation.Config.AppSettings.Get(DesktopDictation.Config.SettingKeys.ReplaceAllTextWhenRemovingAllFields, false);
      List<SelsaLia.Core.DictationHistory.Diff> changes = Commit.Compare(_head.Value, _head.Previous.Value, replaceAllTextWhenRemovingAllFields);
      if (Patch(appTextField, changes))
      {
        _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' from='{TextUtil.EscapeCRLF(_head.Value.Text)}' to='{TextUtil.EscapeCRLF(_head.Previous.Value.Text)}'");
        _head = _head.Previous;
      }

      _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' text='{TextUtil.EscapeCRLF(_head.Value.Text)}'");
      return _head.Value;
    }

    /// <summary>
    /// Gets the commit at the end of the linked list.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    public Commit GetCommit(IApplicationTextField appTextField)
    {
      if (appTextField.Id != _id || appTextField.ControlId != _controlId)
      {
        throw new InvalidOperationException("Cannot get commit for a different control");
      }

      // Returns the current state, not always the newest node. After an undo, newer commits still
      // sit in front of _head.
      return (_head != null) ? _head.Value : null;
    }

    /// <summary>
    /// Gets the inserted text, which is the sentence directly preceding the end of the linked list.
    /// The last edit could be an insertion, or, if the field was edited, then it would be the preceding
    /// edit; which may be an insertion.  If the linked list only contains one edit, then the there is
    /// nothing to compare.
    /// </summary>
    /// <param name="appTextField">The application-specific object that represents the text control being updated.</param>
    /// <param name="dtp">Contains methods for analyzing text.</param>
    /// <returns>Returns the last sentence in the text field.  Will remove trailing punctuation.</returns>
    public string GetLastInsertedText(IApplicationTextField appTextField, DesktopDictation.DictationTarget.DictationTextProcessing dtp)
    {
      if (appTextField.Id != _id || appTextField.ControlId != _controlId)
      {
        throw new InvalidOperationException("Cannot get last inserted text for a different control");
      }

      if (_head == null || _head.Next == null)
      {
        return string.Empty;
      }

      //
      // Find the first edit that is not a skip commit, the skip commits are skipped.
      //
      var head = _head;
      // Walks back past skip commits. If the older end is reached before a non-skip commit that
      // still has an older neighbour, there is nothing to compare, so the method returns empty.
      while (head.Value.IsSkipCommit())
      {
        head = head.Next;
        if (head.Next == null)
        {
          return string.Empty;
        }
      }

      // The diff runs from the older commit to the current one, so INSERT entries are the text
      // added by the latest real edit.
      List<SelsaLia.Core.DictationHistory.Diff> changes = Commit.Compare(head.Next.Value, head.Value, false);

      //
      // Only interested in newly inserted text.
      //
      var inserts = changes.Where(d => d.operation == SelsaLia.Core.DictationHistory.Operation.INSERT);

      //
      // If we have anything but a single insert, return empty.
      //
      if (inserts.Count() != 1)
      {
        return string.Empty;
      }

      //
      // Get the inserted text.
      //
      string text = inserts.First().text.Trim();

      //
      // Get the last sentence.
      //
      text = dtp.GetCurrentSentence(text, text.Length - 1, out _, out _);

      //
      // Remove any trailing punctuation.
      //
      while (text.Length > 1 && (dtp.IsEndOfSentence(text) || dtp.IsNonSentenceFinalPunctuation(text[text.Length - 1])))
      {
        text = text.Substring(0, text.Length - 1);
      }

      return text;
    }

    /// <summary>
    /// Adds a commit at the current head. Returns null when the commit would be a duplicate and
    /// nothing is added.
    /// </summary>
    private Commit AddCommit(IApplicationTextField appTextField, Commit commit)
    {
      LinkedListNode<Commit> node = new LinkedListNode<Commit>(commit);

      // The linked list should not be empty because the history should contain at least one entry of the control initial state
      //
      if (_head == null)
      {
        _history.AddFirst(node);
        _head = node;
      }
      else
      {
        //
        // Avoid adding redundant commits.  Except if the previous commit is a duplicate
        // skip command, we want to avoid adding skip commands when the text isn't changing
        // between the two commits.  On the other hand we want to add a skip command to
        // hold our reason for the skip if the previous commit
        //
        bool newCommitIsSkipCommand = commit.IsSkipCommit(out string skipReason);
        bool prevCommitIsSkipCommand = _head.Value.IsSkipCommit(out skipReason);
        bool textIsSame = _head.Value.Text.Equals(node.Value.Text);
        bool commitIsNeeded = false;

        if (newCommitIsSkipCommand)
        {
          if (!prevCommitIsSkipCommand || !textIsSame)
          {
            commitIsNeeded = true;
          }
        }
        else
        {
          commitIsNeeded = !textIsSame;
        }

        if (!commitIsNeeded)
        {
          // Skip commit and previous commit both have same text - no commit needed
          return null;
        }

        // Invalidate previous branch because a new branch is created
        TrimRedo();

        // Add new item after head
        _history.AddBefore(_head, node);
        _head = node;
      }

      _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' text='{Regex.Replace(node.Value.Text ?? string.Empty, @"[\r\n]", "_")}'");

      return node.Value;
    }

    /// <summary>
    /// Replays a list of diffs on the live control, keeping an index into the text. Then it moves
    /// the user's selection to its matching position in the new text.
    /// </summary>
    private bool Patch(IApplicationTextField appTextField, List<SelsaLia.Core.DictationHistory.Diff> changes)
    {
      int setStart = 0;
      int setEnd = 0;
      int setLength = 0;
      bool supportsSelectRange = true;

      // Some controls throw on GetSelectedRange. For those, edits are located by finding their
      // text, and the caret ends at the end of the document.
      try
      {
        Range setRange = appTextField.GetSelectedRange();
        setStart = setRange.Start;
        setEnd = setRange.End;
        setLength = setEnd - setStart;
      }
      catch (Exception)
      {
        _log.Warn($"id={appTextField.Id} controlId='{appTextField.ControlId}' - control does not support GetSelectedRange");
        setStart = 0;
        setEnd = 0;
        setLength = 0;
        supportsSelectRange = false;
      }

      int index = 0;
      int lastIndex = 0;
      int nextIndex = 0;
      string operation = "";
      SelsaLia.Core.DictationHistory.Operation lastOperation = SelsaLia.Core.DictationHistory.Operation.EQUAL;
      if (!supportsSelectRange)
      {
        // Move to the beginning of the document as a sane initial value if control does not support SelectRange
        appTextField.MoveToBeginningOfDocument();
      }
      foreach (SelsaLia.Core.DictationHistory.Diff diff in changes)
      {
        int increment = 0; // amount the change will increment nextIndex by
        string printText = TextUtil.EscapeCRLF(diff.text);
        lastIndex = index;
        // Indexes count positions in the text as it is after the previous diffs were applied. For
        // example, an EQUAL of 5 characters from 0 sets nextIndex to 5.
        nextIndex = lastIndex + diff.text.Length;
        switch (diff.operation)
        {
          case SelsaLia.Core.DictationHistory.Operation.EQUAL:
            operation = "EQUAL";
            // Use the select range below as a second chance to set the caret into a valid position
            if (!supportsSelectRange)
            {
              appTextField.SelectText(diff.text);
              appTextField.UnselectText();
            }
            index = nextIndex;
            break;
          case SelsaLia.Core.DictationHistory.Operation.DELETE:
            operation = "DELETE";
            if (supportsSelectRange)
            {
              appTextField.SelectRange(new Range(lastIndex, nextIndex));
            }
            else
            {
              appTextField.SelectText(diff.text);
            }
            appTextField.DeleteSelection();
            // After a delete, later text shifts left by the deleted length and the index stays at
            // the deletion point.
            increment = -1 * diff.text.Length;
            index = lastIndex;
            break;
          case SelsaLia.Core.DictationHistory.Operation.INSERT:
            operation = "INSERT";
            if (supportsSelectRange)
            {
              appTextField.SelectRange(new Range(lastIndex, lastIndex));
            }
            string adjustedText = AdjustInsertedText(diff.text);
            appTextField.TransferText(adjustedText);
            // The shift uses the adjusted length because that is what was actually typed into the
            // control.
            increment = adjustedText.Length;
            index = lastIndex + adjustedText.Length;
            break;
        }
        _log.Info($"id={appTextField.Id} controlId='{appTextField.ControlId}' - operation={operation} change='{printText}' range={lastIndex}-{nextIndex}");

        // Transform the selected range start position based on the current change...
        // Compensate for a space insertion so the start position does not include the space
        // Payload  ^         |XbcdefgX|                          default (^=cursor, |X|=selection)
        // Undo     ^     |XabcdefgX|                          undo with default implementation
        // Redo     ^           |XabcdefgX|                    redo with default implementation
        // Redo     ^          |XYZabcdefgX|                   redo with special handling
        bool compensateForSpace = setStart >= lastIndex && diff.operation == SelsaLia.Core.DictationHistory.Operation.INSERT && lastOperation == SelsaLia.Core.DictationHistory.Operation.EQUAL;
        // A selection wholly after this change moves by its size. A selection starting inside an
        // unchanged run is clamped to the run's start.
        if (setStart > nextIndex)
        {
          setStart += increment;
        }
        else if (compensateForSpace)
        {
          setStart += increment;
          setEnd += increment;
        }
        else if (setStart > lastIndex && diff.operation == SelsaLia.Core.DictationHistory.Operation.EQUAL)
        {
          setStart = lastIndex;
        }
        else if (setStart >= lastIndex && diff.operation == SelsaLia.Core.DictationHistory.Operation.INSERT && lastOperation == SelsaLia.Core.DictationHistory.Operation.EQUAL && setLength == 0)
        {
          setStart += increment;
        }
        // Transform the selected range end position based on the current change...
        if (!compensateForSpace)
        {
          if (setEnd > nextIndex)
          {
            setEnd += increment;
          }
          else if (setEnd > lastIndex && diff.operation == SelsaLia.Core.DictationHistory.Operation.INSERT)
          {
            setEnd += increment;
          }
          else if (setEnd > lastIndex && diff.operation == SelsaLia.Core.DictationHistory.Operation.EQUAL)
          {
            setEnd = lastIndex;
          }
          else if (setEnd == lastIndex && diff.operation == SelsaLia.Core.DictationHistory.Operation.INSERT && lastOperation == SelsaLia.Core.DictationHistory.Operation.EQUAL)
          {
            setEnd += increment;
          }
        }
        lastOperation = diff.operation;
      }

      // Ensure the selected range positions are within the text field
      if (supportsSelectRange)
      {
        // origTextLength is the original document length, with corrections as appropriate using the next index
        int origTextLength = index;
        if (setEnd > origTextLength)
        {
          setEnd = origTextLength;
        }
        if (setStart > origTextLength)
        {
          setStart = origTextLength;
        }
        // Ensure start/end are not less than 0
        if (setStart < 0)
        {
          setStart = 0;
        }
        if (setEnd < 0)
        {
          setEnd = 0;
        }

        Range setRange = new Range(setStart, setEnd);
        try
        {
          Range currRange = appTextField.GetSelectedRange();
          // SelectRange is called only when the selection differs, so the control is touched no
          // more than needed.
          if (!setRange.Equals(currRange))
          {
            appTextField.SelectRange(setRange);
          }
        }
        catch (Exception)
        {
          _log.Warn($"id={appTextField.Id} controlId='{appTextField.ControlId}' - control does not support SelectRange");
          appTextField.MoveToEndOfDocument();
        }
      }
      else
      {
        // No selection support, position at end of document
        appTextField.MoveToEndOfDocument();
      }


      // Every path returns true, so callers always advance _head after a patch.
      return true;
    }

    /// <summary>
    /// Adjusts text being inserted in the undo queue.  Normally this function will just output the original
    /// text.  However, several applications do not support this type of input.  Word, for example,
    /// inserts special space characters when entering undo commands with unicode zero width space characters.
    /// Since the field contents and app-specific commands contain those characters, we have to dynamically
    /// adjust to special character insertions.
    /// </summary>
    private static string AdjustInsertedText(string text)
    {
      // Remove Unicode 200B (zero width space) in Chrome leaves a space (20) that's never removed
      if (DesktopDictation.Config.AppSettings.Get(DesktopDictation.Config.SettingKeys.RemoveSpecialCharactersFromUndo, false))
      {
        text = text.Replace("\u200b", "");
      }

      return text;
    }

    /// <summary>
    /// Removes every node in front of _head, the undone commits, from _head.Previous up to First.
    /// </summary>
    private void TrimRedo()
    {
      if (_head.Previous == null)
      {
        // There is no redo history
        return;
      }

      LinkedListNode<Commit> node = _head.Previous;
      while (node != null)
      {
        LinkedListNode<Commit> prevNode = node.Previous;
        _history.Remove(node);
        node = prevNode;
      }
    }
  }
}
