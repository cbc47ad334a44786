/*
 * Builds the objects a cloud recognizer needs, in order: client details and dictation engine
 * infos, then a recognizer configuration from them, then an IAsyncRecognizer from an int and that
 * configuration. Unlike most interfaces here, it extends neither IRefObject nor IDisposable.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("213C69B9-878F-459B-A3F2-8082E3B0C15F")]
    public interface ICloudFactory
    {
        IClientDetails constructClientDetails(string arg1, string arg2);
        IClientDetails constructClientDetails(string arg1, string arg2, string arg3, string arg4);
        IAsyncRecognizer constructCloudRecognizer(int arg1, ICloudRecognizerConfiguration arg2);
        /// <summary>
        /// Same arguments as constructCloudRecognizer, plus one trailing string.
        /// </summary>
        IAsyncRecognizer constructCloudRecognizer2(int arg1, ICloudRecognizerConfiguration arg2, string arg3);
        /// <summary>
        /// The five overloads differ in their engine source: an IDictationEngineInfo array, an
        /// IServerConnection with an IStorageManager, both of these, or a string and int pair.
        /// </summary>
        ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(IDictationEngineInfo[] arg1, string arg2);
        ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(IDictationEngineInfo[] arg1, string arg2, string arg3);
        ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(IServerConnection arg1, string arg2, string arg3, IStorageManager arg4);
        ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(string arg1, int arg2, string arg3, string arg4);
        ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(IDictationEngineInfo[] arg1, string arg2, string arg3, IServerConnection arg4, IStorageManager arg5);
        IDictationEngineInfo constructDictationEngineInfo(string arg1, int arg2);
        IDictationEngineInfo constructDictationEngineInfo(string arg1, int arg2, string arg3);
    }
}
