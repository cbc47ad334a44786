using System;

namespace Echo.Contract
{
    /// <summary>
    /// What the host offers the assistant component: text editing in the target window, voice
    /// commands registered by grammar name, named commands, and the host's notifications.
    /// </summary>
    public interface IHostControl
    {
        IEditTargetText EditTargetText { get; set; }

        event EventHandler<VoiceCommandAsyncResultEventArg> VoiceCommandFired;
        event EventHandler HostControlUserLoggedOff;
        event EventHandler<PatientContextChangedEventArgs> PatientContextChanged;

        void AddVoiceCommand(string grammarName, string jsgfGrammar);
        void RemoveVoiceCommand(string grammarName);
        void ExecuteCommand(string commandName);
    }
}
