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
        private readonly object _lock = new object();
        private readonly Dictionary<string, FieldCommand> _commands = new Dictionary<string, FieldCommand>();
        private IAsyncRecognizer _recognizer;
        private bool _disposed;

        public CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        public FieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager, FieldCommand.Priority priority)
            : this(recordingControl, dictationResultManager, priority, () => true)
        {
        }

        /// <summary>
        /// Commands run only while isActive returns true, e.g. while their window is visible.
        /// </summary>
        public FieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager, Func<bool> isActive)
            : this(recordingControl, dictationResultManager, FieldCommand.Priority.Normal, isActive)
        {
        }

        private FieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager, FieldCommand.Priority priority, Func<bool> isActive)
        {
            _recordingControl = recordingControl;
            _dictationResultManager = dictationResultManager;
            _priority = priority;
            _isActive = isActive;

            _dictationResultManager.ResultFinalized += DictationResultManager_ResultFinalized;
            CommonResourceProvider.Instance.Subscribe(this);
        }

        public void Add(FieldCommand command)
        {
            IAsyncRecognizer recognizer;
            lock (_lock)
            {
                _commands[command.Id] = command;
                recognizer = _recognizer;
            }

            if (recognizer != null && AddField(recognizer, command))
            {
                _recordingControl.CommitChanges();
            }
        }

        public void Remove(string id)
        {
            IAsyncRecognizer recognizer;
            lock (_lock)
            {
                if (!_commands.Remove(id))
                {
                    return;
                }
                recognizer = _recognizer;
            }

            if (recognizer != null && RemoveField(recognizer, id))
            {
                _recordingControl.CommitChanges();
            }
        }

        /// <summary>
        /// Removes every command, e.g. when a window or wizard step stops listening. This manager
        /// keeps one kind of command, so both flags lead to the same removal.
        /// </summary>
        public void RemoveAll(bool removeNonGenericCommands, bool removeGenericCommands = true)
        {
            IAsyncRecognizer recognizer;
            List<string> ids;
            lock (_lock)
            {
                ids = _commands.Keys.ToList();
                _commands.Clear();
                recognizer = _recognizer;
            }

            bool removed = false;
            if (recognizer != null)
            {
                foreach (var id in ids)
                {
                    removed |= RemoveField(recognizer, id);
                }
            }
            if (removed)
            {
                _recordingControl.CommitChanges();
            }
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            List<FieldCommand> commands;
            lock (_lock)
            {
                if (_disposed || bundle.AsyncRecognizer == _recognizer)
                {
                    return;
                }
                _recognizer = bundle.AsyncRecognizer;
                commands = _commands.Values.ToList();
            }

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
                _recordingControl.CommitChanges();
            }
        }

        private void DictationResultManager_ResultFinalized(object sender, ResultFinalizedEventArgs args)
        {
            if (args.IsPartialResult || args.FieldId == null)
            {
                return;
            }

            FieldCommand command;
            lock (_lock)
            {
                _commands.TryGetValue(args.FieldId, out command);
            }

            if (command == null || !_isActive())
            {
                return;
            }

            _log.Info($"running voice command fieldId={command.Id}");
            command.Action(args);
        }

        private bool AddField(IAsyncRecognizer recognizer, FieldCommand command)
        {
            try
            {
                recognizer.addGrammarField(command.Id, false, command.Grammar, 0f);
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
                _disposed = true;
                recognizer = _recognizer;
                ids = _commands.Keys.ToList();
                _commands.Clear();
            }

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
                    _recordingControl.CommitChanges();
                }
            }
        }
    }
}
