/*
 * Configures a local recognizer through setters; the channel is the only value that can be read
 * back, via getRecognizerChannel.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("0D95BB02-D526-418A-92BA-3DB2D9C2FB34")]
    public interface ILocalRecognizerConfiguration : IRefObject, IDisposable
    {
        string getRecognizerChannel();
        void setCreatePartialResults(bool flag);
        void setDataTransferConfiguration(int config);
        void setRecognizerChannel(string channel);
        void setRecognizerDomain2(string domain);
        void setRecordingStrategy(int strategy);
    }
}
