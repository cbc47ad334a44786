/*
 * Declares the COM-visible factory that creates the recognizer-side objects and answers lookups
 * about channels, languages and specialties. Its types chain together. constructStorageManager2
 * gives an IStorageManager, and with an IServerConnection that feeds constructUserManager and
 * constructLocalRecognizerConfiguration4. Their results, plus the same connection, feed
 * constructLocalRecognizer4. The lookup methods take the same storage-and-connection pair. Unlike
 * most objects it builds, the factory itself extends neither IRefObject nor IDisposable.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("AA8E229A-3FCF-449D-8BC7-3486A43C3ACB")]
public interface IAsyncRecognizerFactory
{
    /// <summary>
    /// constructAmeSpeechControl returns a control that joins a recognizer through
    /// IAmeSpeechControl.connect. constructAsyncResultSet returns the set type that
    /// constructCiaeDocument takes as its first argument.
    /// </summary>
    Interop.AnyModalCaptureCLR.IAmeSpeechControl constructAmeSpeechControl();
    Interop.AnyModalCaptureCLR.IAsyncResultAlternative constructAsyncResultAlternative();
    Interop.AnyModalCaptureCLR.IAsyncResultSet constructAsyncResultSet();
    Interop.AnyModalCaptureCLR.IAudioConsumer constructAudioConsumer(string channel);
    Interop.AnyModalCaptureCLR.IAudioProducer constructAudioProducer();
    Interop.AnyModalCaptureCLR.ICiaeDocument constructCiaeDocument(Interop.AnyModalCaptureCLR.IAsyncResultSet arg1, string arg2, string arg3);
    /// <summary>
    /// recordingDevice is an int here, unlike the string device names used by IAudioEventSource and
    /// IAudioProducer. servConn is passed again even though constructLocalRecognizerConfiguration4
    /// also takes a connection.
    /// </summary>
    Interop.AnyModalCaptureCLR.IAsyncRecognizer constructLocalRecognizer4(int recordingDevice, Interop.AnyModalCaptureCLR.IServerConnection servConn, Interop.AnyModalCaptureCLR.ILocalRecognizerConfiguration config, Interop.AnyModalCaptureCLR.IUserManager manager, string speakerId);
    /// <summary>
    /// The two configuration constructors differ in how the server is given: version 2 takes
    /// baseEndpoint, userName, password and account strings, while version 4 takes an
    /// IServerConnection.
    /// </summary>
    Interop.AnyModalCaptureCLR.ILocalRecognizerConfiguration constructLocalRecognizerConfiguration2(string modeName, Interop.AnyModalCaptureCLR.IStorageManager storage, string baseEndpoint, string userName, string password, string account);
    Interop.AnyModalCaptureCLR.ILocalRecognizerConfiguration constructLocalRecognizerConfiguration4(string modeName, Interop.AnyModalCaptureCLR.IStorageManager storage, Interop.AnyModalCaptureCLR.IServerConnection iServerConnection);
    Interop.AnyModalCaptureCLR.IRecognizerModeProvider constructRecognizerModeProvider(Interop.AnyModalCaptureCLR.IStorageManager arg1, Interop.AnyModalCaptureCLR.IServerConnection arg2, Interop.AnyModalCaptureCLR.IUserManager arg3);
    Interop.AnyModalCaptureCLR.IReplacementRule constructReplacementRule(string arg1, string arg2);
    Interop.AnyModalCaptureCLR.IInteractiveTools constructInteractiveTools();
    Interop.AnyModalCaptureCLR.IStorageManager constructStorageManager2(string basePath);
    /// <summary>
    /// constructTestRecognizer takes no arguments, so it needs none of the storage, connection or
    /// user objects that constructLocalRecognizer4 takes.
    /// </summary>
    Interop.AnyModalCaptureCLR.IAsyncRecognizer constructTestRecognizer();
    Interop.AnyModalCaptureCLR.IUserManager constructUserManager(Interop.AnyModalCaptureCLR.IStorageManager storage, Interop.AnyModalCaptureCLR.IServerConnection serverConnection);
    Interop.AnyModalCaptureCLR.IUserSettings constructUserSettings(string speakerId);
    Interop.AnyModalCaptureCLR.IUserWord constructWord(string arg1, string arg2, string arg3, string arg4, float arg5);
    string getRecognizerChannel(Interop.AnyModalCaptureCLR.IStorageManager arg1, Interop.AnyModalCaptureCLR.IServerConnection arg2, string arg3);
    string getSpeakerLanguage(string arg1, Interop.AnyModalCaptureCLR.IStorageManager arg2, Interop.AnyModalCaptureCLR.IServerConnection arg3);
    string getSpecialtyDisplayName(Interop.AnyModalCaptureCLR.IStorageManager storage, Interop.AnyModalCaptureCLR.IServerConnection serverConnection, string specialty, string locale);
    [System.Obsolete("Call getSpecialtyDomainWithLocale instead")]
    string getSpecialtyDomain(Interop.AnyModalCaptureCLR.IStorageManager storage, Interop.AnyModalCaptureCLR.IServerConnection serverConnection, string specialty);
    string getSpecialtyDomainWithLocale(Interop.AnyModalCaptureCLR.IStorageManager storage, Interop.AnyModalCaptureCLR.IServerConnection serverConnection, string specialty, string locale);
    /// <summary>
    /// applicationName is optional, and C# compiles the declared default into each call site, so a
    /// changed default reaches callers only when they are rebuilt.
    /// </summary>
    [System.Obsolete("Call getSpecialtyNamesWithLocale or getSpecialtyNamesWithLocale2 instead")]
    string[] getSpecialtyNames(Interop.AnyModalCaptureCLR.IStorageManager storage, Interop.AnyModalCaptureCLR.IServerConnection serverConnection, string applicationName = "");
    /// <summary>
    /// getSpecialtyNamesWithLocale keeps applicationName and adds locale, while
    /// getSpecialtyNamesWithLocale2 drops applicationName and takes only locale.
    /// </summary>
    string[] getSpecialtyNamesWithLocale(Interop.AnyModalCaptureCLR.IStorageManager storage, Interop.AnyModalCaptureCLR.IServerConnection serverConnection, string applicationName, string locale);
    string[] getSpecialtyNamesWithLocale2(Interop.AnyModalCaptureCLR.IStorageManager storage, Interop.AnyModalCaptureCLR.IServerConnection serverConnection, string locale);
    /// <summary>
    /// These two setters have no matching getters on the factory, whereas getRecognizerChannel
    /// returns a channel string for a storage manager, a connection and a string.
    /// </summary>
    void setRecognizerDefaultChannel(string newDefaultChannel);
    void setRecognizerDefaultLanguage(string newDefaultLanguage);
}
