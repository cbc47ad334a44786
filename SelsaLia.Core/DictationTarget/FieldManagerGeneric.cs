using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core.Recording;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// Registers voice commands as grammar fields with the current recognizer and runs a command's
    /// action when a final result for its field arrives. The commands are registered again with
    /// each new recognizer (for example after login).
    /// </summary>
    public class FieldManagerGeneric : ICommonResourceSubscriber, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IRecordingControl _recordingControl;
        private readonly DictationResultManager _dictationResultManager;
        private readonly FieldCommand.Priority _priority;
        private readonly Func<bool> _isActive;
        private readonly double _fuzzyThreshold;
        private readonly double _stickyThreshold;
        /// <summary>
        /// -1 means no sticky count is running; 0 and up counts the final results since
        /// RemoveAll(false).
        /// </summary>
        private int _resultsSinceFocusLost = -1;
        private readonly object _lock = new object();
        /// <summary>
        /// Keyed by field id; these commands are registered again with each new recognizer.
        /// </summary>
        private readonly Dictionary<string, FieldCommand> _commands = new Dictionary<string, FieldCommand>();
        /// <summary>
        /// Null until a recognizer arrives; commands added before then are registered when it does.
        /// </summary>
        private IAsyncRecognizer _recognizer;
        private bool _disposed;

        public CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        /// <summary>
        /// Always active, with no fuzzy tolerance and no sticky expiry.
        /// </summary>
        public FieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager, FieldCommand.Priority priority)
            : this(recordingControl, dictationResultManager, priority, () => true, 0, 0)
        {
        }

        /// <summary>
        /// Commands run only while fieldActiveStateChecker returns true, e.g. while their window is
        /// visible. fuzzyThreshold is the tolerance the recognizer is given for matching the spoken
        /// text against each command's grammar (0 = the recognizer's default). stickyThreshold is
        /// how many final results the FieldCommandKeepActive commands stay registered after the
        /// window lost focus (0 = until it regains focus or closes).
        /// </summary>
        public FieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager, Func<bool> fieldActiveStateChecker,
            double fuzzyThreshold = 0, double stickyThreshold = 0)
            : this(recordingControl, dictationResultManager, FieldCommand.Priority.Normal, fieldActiveStateChecker, fuzzyThreshold, stickyThreshold)
        {
        }

        /// <summary>
        /// For a manager built before the recording control: it commits its changes on the
        /// recognizer itself (see CommitChanges).
        /// </summary>
        protected FieldManagerGeneric(DictationResultManager dictationResultManager)
            : this(null, dictationResultManager, FieldCommand.Priority.Normal, () => true, 0, 0)
        {
        }

        private FieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager, FieldCommand.Priority priority, Func<bool> isActive,
            double fuzzyThreshold, double stickyThreshold)
        {
            _recordingControl = recordingControl;
            _dictationResultManager = dictationResultManager;
            _priority = priority;
            _isActive = isActive;
            _fuzzyThreshold = fuzzyThreshold;
            _stickyThreshold = stickyThreshold;

            // Both subscriptions come after the fields are set, so a handler run from them finds
            // the fields set.
            _dictationResultManager.ResultFinalized += DictationResultManager_ResultFinalized;
            CommonResourceProvider.Instance.Subscribe(this);
        }

        public void Add(FieldCommand command)
        {
            IAsyncRecognizer recognizer;
            lock (_lock)
            {
                // An existing id is replaced, and the recognizer is asked to add the field again.
                _commands[command.Id] = command;
                recognizer = _recognizer;
            }

            // The recognizer is called outside the lock. Changes are committed only when the field
            // was added; after a failure the command stays in the map for the next recognizer.
            if (recognizer != null && AddField(recognizer, command))
            {
                CommitChanges(recognizer);
            }
        }

        public void Remove(string id)
        {
            IAsyncRecognizer recognizer;
            lock (_lock)
            {
                // Unknown id: nothing is removed and nothing is committed.
                if (!_commands.Remove(id))
                {
                    return;
                }
                recognizer = _recognizer;
            }

            if (recognizer != null && RemoveField(recognizer, id))
            {
                CommitChanges(recognizer);
            }
        }

        /// <summary>
        /// Removes the commands, e.g. when a window or wizard step stops listening. Plain commands
        /// go with either flag; the FieldCommandKeepActive commands (the non-generic ones) only with
        /// removeNonGenericCommands, so a window losing focus (RemoveAll(false)) keeps them for
        /// stickyThreshold results.
        /// </summary>
        public void RemoveAll(bool removeNonGenericCommands, bool removeGenericCommands = true)
        {
            IAsyncRecognizer recognizer;
            List<string> ids;
            lock (_lock)
            {
                ids = _commands.Values.Where(c => !(c is FieldCommandKeepActive) || removeNonGenericCommands)
                    .Select(c => c.Id).ToList();
                ids.ForEach(id => _commands.Remove(id));
                // true ends the sticky count (-1). false starts it at 0, so the following final
                // results decide when the kept commands go.
                _resultsSinceFocusLost = removeNonGenericCommands ? -1 : 0;
                recognizer = _recognizer;
            }

            bool removed = false;
            if (recognizer != null)
            {
                foreach (var id in ids)
                {
                    // |= keeps trying the remaining ids after a failure, and one commit covers
                    // them all.
                    removed |= RemoveField(recognizer, id);
                }
            }
            if (removed)
            {
                CommitChanges(recognizer);
            }
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            List<FieldCommand> commands;
            lock (_lock)
            {
                // The same recognizer already has the fields. After Dispose nothing is registered.
                if (_disposed || bundle.AsyncRecognizer == _recognizer)
                {
                    return;
                }
                // Fields registered on the previous recognizer are left as they are.
                _recognizer = bundle.AsyncRecognizer;
                commands = _commands.Values.ToList();
            }

            // A null recognizer only clears the reference; the commands stay in the map for the
            // next one.
            if (bundle.AsyncRecognizer == null || commands.Count == 0)
            {
                return;
            }

            bool added = false;
            foreach (var command in commands)
            {
                added |= AddField(bundle.AsyncRecognizer, command);
            }

            if (added)
            {
                CommitChanges(bundle.AsyncRecognizer);
            }
        }

        private void DictationResultManager_ResultFinalized(object sender, ResultFinalizedEventArgs args)
        {
            // Partial results and results without a field never run a command.
            if (args.IsPartialResult || args.FieldId == null)
            {
                return;
            }

            FieldCommand command;
            bool stickyExpired;
            lock (_lock)
            {
                _commands.TryGetValue(args.FieldId, out command);
                // Every final result counts toward expiry, not only command hits. With
                // stickyThreshold 3, the third final result after RemoveAll(false) expires them; 0
                // never expires.
                stickyExpired = _resultsSinceFocusLost >= 0 && _stickyThreshold > 0 && ++_resultsSinceFocusLost >= _stickyThreshold;
            }

            // The command was looked up before this, so the result that expires the kept commands
            // can still run one.
            if (stickyExpired)
            {
                // Called outside the lock, since RemoveAll takes it; it also resets the count to
                // -1.
                RemoveAll(true, false);
            }

            // _isActive is called outside the lock. An inactive result is ignored but was still
            // counted above.
            if (command == null || !_isActive())
            {
                return;
            }

            _log.Info($"running voice command fieldId={command.Id}");
            try
            {
                // A failing action is logged and does not reach the other ResultFinalized
                // handlers.
                command.Action(args);
            }
            catch (Exception ex)
            {
                _log.Error($"voice command fieldId={command.Id} failed", ex);
            }
        }

        /// <summary>
        /// This needs the recording control, which the protected constructor leaves null, so a
        /// manager built through it must override this.
        /// </summary>
        protected virtual void CommitChanges(IAsyncRecognizer recognizer)
        {
            _recordingControl.CommitChanges();
        }

        private bool AddField(IAsyncRecognizer recognizer, FieldCommand command)
        {
            try
            {
                // If setFieldPriority throws after the field was added, false is still returned,
                // so no commit follows for this command alone.
                recognizer.addGrammarField(command.Id, false, command.Grammar, (float)_fuzzyThreshold);
                recognizer.setFieldPriority(command.Id, (int)_priority);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error($"failed to add voice command fieldId={command.Id}", ex);
                return false;
            }
        }

        private bool RemoveField(IAsyncRecognizer recognizer, string id)
        {
            try
            {
                // removeField's own result decides whether a commit follows.
                return recognizer.removeField(id);
            }
            catch (Exception ex)
            {
                _log.Error($"failed to remove voice command fieldId={id}", ex);
                return false;
            }
        }

        public void Dispose()
        {
            IAsyncRecognizer recognizer;
            List<string> ids;
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                // Set under the lock first, so a recognizer update arriving now registers nothing.
                _disposed = true;
                recognizer = _recognizer;
                ids = _commands.Keys.ToList();
                _commands.Clear();
            }

            // A second Dispose returns above, so these steps run only once.
            _dictationResultManager.ResultFinalized -= DictationResultManager_ResultFinalized;
            CommonResourceProvider.Instance.Unsubscribe(this);

            if (recognizer != null && ids.Count > 0)
            {
                bool removed = false;
                foreach (var id in ids)
                {
                    removed |= RemoveField(recognizer, id);
                }

                if (removed)
                {
                    CommitChanges(recognizer);
                }
            }
        }
    }
}
