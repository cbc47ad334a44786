/*
 * Describes one named piece of document text that can hold nested subsections, forming a tree,
 * plus extra JSON-text properties. Clone and Equals recurse down SubSections, so both cost time in
 * proportion to the whole subtree.
 */
using FDScriptingContract.Supporting;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FDScriptingContract.ApplicationState
{
    [ComVisible(true)]
    public class Section
    {
        /// <summary>
        /// Getter-only and never null, so Clone, Equals and the serializer iterate it without a
        /// check.
        /// </summary>
        public List<Section> SubSections { get; } = new List<Section>();

        public Dictionary<string, string> AdditionalProperties { get; } = new Dictionary<string, string>();
        public string Name { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Each subsection is cloned through this method again, giving a copy of the full tree with
        /// no shared Section objects.
        /// </summary>
        public Section Clone()
        {
            var clone = new Section();
            clone.Name = Name;
            clone.Text = Text;

            foreach (Section section in SubSections)
            {
                clone.SubSections.Add(section.Clone());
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

            if (!(obj is Section otherSection))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(Name, otherSection.Name))
            {
                return false;
            }

            if (!EmptyIsNullComparer.AreEquivalent(Text, otherSection.Text))
            {
                return false;
            }

            // Subsections must match in count, then position by position, each through this same
            // Equals, before the extra properties are compared. Reordering the children makes two
            // sections unequal.
            if (SubSections.Count != otherSection.SubSections.Count)
            {
                return false;
            }

            for (var i = 0; i < SubSections.Count; i++)
            {
                if (!SubSections[i].Equals(otherSection.SubSections[i]))
                {
                    return false;
                }
            }

            return TargetApplicationState.AreAdditionalPropertiesEqual(AdditionalProperties, otherSection.AdditionalProperties);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
