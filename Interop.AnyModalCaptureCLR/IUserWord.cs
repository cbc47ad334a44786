/*
 * A user word: written and spoken forms, a read-only internal form, pronunciations with read-only
 * costs, word class and cost, note, and hidden and casing flags. Activity is readable both through
 * activeForDictation and through isActiveForDictation.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("D055E323-8E51-44C6-AA5F-961679AE5677")]
    public interface IUserWord : IRefObject, IDisposable
    {
        bool activeForDictation { get; set; }
        float[] costs { get; }
        bool excludeMultipleCasings { get; set; }
        bool hidden { get; set; }
        string internalForm { get; }
        string note { get; set; }
        string[] pronunciations { get; set; }
        string spokenForm { get; set; }
        string wordClass { get; set; }
        float wordCost { get; set; }
        string writtenForm { get; set; }
        void addPronunciation(string arg1, float arg2);
        bool isActiveForDictation();
    }
}
