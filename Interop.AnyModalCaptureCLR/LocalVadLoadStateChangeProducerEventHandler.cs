/*
 * Callback receiving an IAudioProducer source and a JSON string.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void LocalVadLoadStateChangeProducerEventHandler(IAudioProducer source, string json);
}
