namespace SelsaLia.Core.Dictionary
{
    /// <summary>
    /// The dictionary's word categories. Each category has a singular and a plural name (the word
    /// editor picks "Person", the dictionary lists "Names"); Other holds the words outside the
    /// medical categories.
    /// </summary>
    public enum Category
    {
        Other,
        NonMedical = Other,
        Name,
        Names = Name,
        Person = Name,
        Location,
        Locations = Location,
        Diagnosis,
        Diagnoses = Diagnosis,
        Medication,
        Medications = Medication,
        Procedure,
        Procedures = Procedure,
        ExcludedWord,
    }

    public static class CategoryExtensions
    {
        /// <summary>
        /// The word class the engine keeps with a word of the category; it also starts the word's
        /// internal form. Other has none.
        /// </summary>
        public static string ToWordClass(this Category category)
        {
            switch (category)
            {
                case Category.Name:
                    return "Name\\";
                case Category.Location:
                    return "Location\\";
                case Category.Diagnosis:
                    return "Diagnosis\\";
                case Category.Medication:
                    return "Medication\\";
                case Category.Procedure:
                    return "Procedure\\";
                case Category.ExcludedWord:
                    return "ExcludedWord\\";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// What one entry of the category is called in messages, e.g. "a name".
        /// </summary>
        public static string ToSingularForm(this Category category)
        {
            switch (category)
            {
                case Category.Name:
                    return "name";
                case Category.Location:
                    return "location";
                case Category.Diagnosis:
                    return "diagnosis";
                case Category.Medication:
                    return "medication";
                case Category.Procedure:
                    return "procedure";
                case Category.ExcludedWord:
                    return "excluded word";
                default:
                    return "word";
            }
        }
    }
}
