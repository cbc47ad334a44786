using ApplicationInterfaceLib.Core;

namespace ApplicationControl.Core
{
    /// <summary>
    /// Holds the boundary words for selections made after an asynchronous result.
    /// </summary>
    public class AsyncResultWordBoundaries
    {
        /// <summary>
        /// Where to start if selecting backwards (left)
        /// </summary>
        public string StartWord { get; }

        /// <summary>
        /// Where to end if selecting forward (right)
        /// </summary>
        public string EndWord { get; }

        public AsyncResultWordBoundaries(string startWord, string endWord)
        {
            StartWord = startWord;
            EndWord = endWord;
        }
    }
}
