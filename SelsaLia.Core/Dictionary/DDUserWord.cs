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

        /// <summary>
        /// A word of the user's group or account rather than the user's own.
        /// </summary>
        public bool IsInherited { get; set; }

        public LockData LockData { get; set; }

        /// <summary>
        /// Where GeneratePron took the pronunciation from: "R" a recorded pronunciation, "S" the
        /// spoken form, "W" the written form.
        /// </summary>
        public string GeneratedPronType { get; private set; }

        public string GeneratedPronunciation { get; private set; }

        /// <summary>
        /// The category whose word class the word has; Other when it has none of them.
        /// </summary>
        public Category GetCategory()
        {
            foreach (Category category in new[] { Category.Name, Category.Location, Category.Diagnosis, Category.Medication, Category.Procedure, Category.ExcludedWord })
            {
                if (_word.wordClass == category.ToWordClass())
                {
                    return category;
                }
            }
            return Category.Other;
        }

        /// <summary>
        /// The word's pronunciation: the first recorded one, else one made from the spoken form,
        /// else one made from the written form.
        /// </summary>
        public void GeneratePron()
        {
            string[] recorded = _word.pronunciations;
            if (recorded != null && recorded.Length > 0 && !string.IsNullOrWhiteSpace(recorded[0]))
            {
                GeneratedPronType = "R";
                GeneratedPronunciation = recorded[0];
            }
            else if (!string.IsNullOrWhiteSpace(SpokenForm))
            {
                GeneratedPronType = "S";
                GeneratedPronunciation = DictionaryUtil.GenerateAutoPron(SpokenForm);
            }
            else
            {
                GeneratedPronType = "W";
                GeneratedPronunciation = DictionaryUtil.GenerateAutoPron(WrittenForm);
            }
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
