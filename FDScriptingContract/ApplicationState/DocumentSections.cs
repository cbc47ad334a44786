/*
 * Holds a document's ID, its ordered list of sections and extra JSON-text properties, and supports
 * deep copying, value comparison and an emptiness test. Clone and Equals walk the sections through
 * Section's own Clone and Equals. The extra properties are compared and tested through the shared
 * helpers on TargetApplicationState.
 */
using FDScriptingContract.Supporting;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    [ComVisible(true)]
    public class DocumentSections
    {
        /// <summary>
        /// Getter-only and created with the object, so it is never null here; callers add or remove
        /// items in place.
        /// </summary>
        public List<Section> Sections { get; } = new List<Section>();

        public Dictionary<string, string> AdditionalProperties { get; } = new Dictionary<string, string>();
        public string DocumentID { get; set; }

        public bool ContainsMeaningfulData()
        {
            return ContainsMeaningfulData(this);
        }

        /// <summary>
        /// Sections are cloned one by one, so the copy shares no Section objects with this one;
        /// extra property values are strings and can be shared.
        /// </summary>
        public DocumentSections Clone()
        {
            var clone = new DocumentSections();
            clone.DocumentID = DocumentID;

            foreach (Section section in Sections)
            {
                clone.Sections.Add(section.Clone());
            }

            foreach (var highLevelProperty in AdditionalProperties)
            {
                clone.AdditionalProperties[highLevelProperty.Key] = highLevelProperty.Value;
            }

            return clone;
        }

        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            if (!(obj is DocumentSections otherDocument))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(DocumentID, otherDocument.DocumentID))
            {
                return false;
            }

            if (Sections == otherDocument.Sections)
            {
                return true;
            }

            if (Sections.Count != otherDocument.Sections.Count)
            {
                return false;
            }

            // Sections must match pairwise in the same position, so the same sections in a
            // different order are not equal.
            if (Sections.Where((t, i) => !t.Equals(otherDocument.Sections[i])).Any())
            {
                return false;
            }

            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, otherDocument.AdditionalProperties);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool ContainsMeaningfulData(DocumentSections document)
        {
            if (document == null) return false;

            if (!string.IsNullOrEmpty(document.DocumentID))
            {
                return true;
            }

            // Any section counts, even one with no name, text or subsections.
            if (document.Sections.Any())
            {
                return true;
            }

            if (TargetApplicationState.DoAdditionalPropertiesContainsMeaningfulData(document.AdditionalProperties))
            {
                return true;
            }

            return false;
        }
    }
}
