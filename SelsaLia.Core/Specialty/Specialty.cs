namespace SelsaLia.Core.Specialty
{
    /// <summary>
    /// One medical specialty the recognizer offers: its id, its recognizer domain, its display
    /// name and an alternative name (empty when it has none).
    /// </summary>
    public class Specialty
    {
        public Specialty(string id, string domainId, string name, string alternativeName)
        {
            Id = id;
            DomainId = domainId;
            Name = name;
            AlternativeName = alternativeName;
        }

        public string Id { get; }

        public string DomainId { get; }

        public string Name { get; }

        public string AlternativeName { get; }
    }
}
