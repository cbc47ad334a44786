using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core.Dictionary
{
    /// <summary>
    /// A dictionary word as the program handles it: wraps the engine's IUserWord, which
    /// getWrapped gives back for saving to the user settings.
    /// </summary>
    public class DDUserWord
    {
        private readonly IUserWord _word;

        public DDUserWord(IUserWord word)
        {
            _word = word;
        }

        public IUserWord getWrapped()
        {
            return _word;
        }

        public string WrittenForm => _word.writtenForm;

        public string SpokenForm => _word.spokenForm;

        public bool IsHidden
        {
            get => _word.hidden;
            set => _word.hidden = value;
        }

        public void setActiveForDictation(bool active)
        {
            _word.activeForDictation = active;
        }

        public void setPronunciations(string[] pronunciations)
        {
            _word.pronunciations = pronunciations;
        }

        public void setWordClass(string wordClass)
        {
            _word.wordClass = wordClass;
        }

        public void setWordCost(float cost)
        {
            _word.wordCost = cost;
        }

        public override string ToString()
        {
            return WrittenForm;
        }
    }
}
