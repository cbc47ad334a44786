/*
 * Extends the Echo messenger contract with ten events whose names end in Received. The drawer and
 * message balloon events use the parameterless EmptyEventHandler; the others pass flags, strings
 * or dictionaries through the delegates declared alongside.
 */
namespace SelsaLia.Core.Echo
{
    public interface IMessengerWithEvents : global::Echo.Contract.IMessenger
    {
        event EmptyEventHandler OpenDrawerReceived;
        event EmptyEventHandler CloseDrawerReceived;
        event ShowCapdEventHandler ShowCapdReceived;
        event EmptyEventHandler ShowMessageBalloonReceived;
        event EmptyEventHandler HideMessageBalloonReceived;
        event StatusChangeEventHandler ServerConnectionStatusChangeReceived;
        event UserFeedbackEventHandler UserFeedbackReceived;
        event IsUpdatingEventHandler IsUpdatingReceived;
        event AlertCountEventHandler AlertCountReceived;
        event WindowStatusEventHandler WindowStatusReceived;
    }
}
