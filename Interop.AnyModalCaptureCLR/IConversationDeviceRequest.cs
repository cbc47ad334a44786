/*
 * Describes a device requested for a conversation, with the same type, location, name and channel
 * as IConversationDevice, plus an IAudioConsumer and a TestConversationDevice.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("231ABCE7-FF94-487C-B0D1-76BDD35BD2EF")]
    public interface IConversationDeviceRequest : IRefObject, IDisposable
    {
        ConversationDeviceType deviceType { get; }
        ConversationDeviceLocation deviceLocation { get; }
        string deviceName { get; }
        string channel { get; }
        IAudioConsumer audioConsumer { get; }
        TestConversationDevice testDevice { get; }
    }
}
