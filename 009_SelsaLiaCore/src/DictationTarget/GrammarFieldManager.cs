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
    /// Voice commands kept registered as grammar fields with the current recognizer: they are
    /// added again to each new recognizer (for example after sign-in), and a command's action runs
    /// when a final result for its field arrives. Unlike FieldManagerGeneric it commits the changes
    /// on the recognizer itself, as it is built before the recording control.
    /// </summary>
    public abstract class GrammarFieldManager : ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object _lock = new object();
        private readonly Dictionary<string, FieldCommand> _commands = new Dictionary<string, FieldCommand>();
        private IAsyncRecognizer _recognizer;

        public CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        protected GrammarFieldManager(DictationResultManager dictationResultManager)
        {
            dictationResultManager.ResultFinalized += DictationResultManager_ResultFinalized;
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
                Commit(recognizer);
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

            try
            {
                if (recognizer != null && recognizer.removeField(id))
                {
                    Commit(recognizer);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"failed to remove fieldId={id}", ex);
            }
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            List<FieldCommand> commands;
            lock (_lock)
            {
                if (bundle.AsyncRecognizer == _recognizer)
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
                Commit(bundle.AsyncRecognizer);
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

            if (command == null)
            {
                return;
            }

            _log.Info($"running voice command fieldId={command.Id}");
            try
            {
                command.Action(args);
            }
            catch (Exception ex)
            {
                _log.Error($"voice command fieldId={command.Id} failed", ex);
            }
        }

        private static bool AddField(IAsyncRecognizer recognizer, FieldCommand command)
        {
            try
            {
                recognizer.addGrammarField(command.Id, false, command.Grammar, 0f);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error($"failed to add fieldId={command.Id}", ex);
                return false;
            }
        }

        private static void Commit(IAsyncRecognizer recognizer)
        {
            try
            {
                recognizer.commitChanges();
            }
            catch (Exception ex)
            {
                _log.Error("failed to commit the field changes", ex);
            }
        }
    }
}
