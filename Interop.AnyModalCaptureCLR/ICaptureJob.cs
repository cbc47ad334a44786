/*
 * Declares a capture job with settable identity fields and patient info, read-only times, state
 * and retry count, a string-keyed property bag, and actions fetched by int index through getAction
 * beside the int actionN.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("C74696B6-9949-4481-9BAC-8924BB33ADA3")]
public interface ICaptureJob : IRefObject, System.IDisposable
{
    int actionN { get; }
    string audioCreateTime { get; }
    string authorId { get; set; }
    string completeTime { get; }
    string dataCompleteTime { get; }
    string externalId { get; set; }
    string jobId { get; }
    string jsmId { get; }
    Interop.AnyModalCaptureCLR.IPatientInfo patientInfo { get; set; }
    string reportId { get; set; }
    int retryCount { get; }
    int state { get; }
    string worktype { get; set; }
    event Interop.AnyModalCaptureCLR.JobStateChangedEventHandler jobStateChanged;
    /// <summary>
    /// retryCount is read-only and no retry limit is exposed here; retryCountExceeded is the only
    /// declared event named for it.
    /// </summary>
    event Interop.AnyModalCaptureCLR.RetryCountExceededEventHandler retryCountExceeded;
    void abandon();
    Interop.AnyModalCaptureCLR.IAction getAction(int arg1);
    string getProperty(string arg1);
    void interrupt();
    string[] listProperties();
    void setProperty(string arg1, string arg2);
}
