using System.Collections.Generic;
using System.Linq;
using SelsaLia.Core.ButtonMapping.Triggers;

namespace SelsaLia.Core.ButtonMapping
{
    /// <summary>
    /// The user's button mappings as read from the settings, and the mapping a trigger runs.
    /// </summary>
    public class ButtonMappingModel
    {
        public ButtonMappingModel(List<Mapping> mappings)
        {
            Mappings = mappings.Where(m => !m.DeserializationFailed).ToList();
        }

        public List<Mapping> Mappings { get; }

        /// <summary>
        /// The keys to register as hot keys, each once.
        /// </summary>
        public IEnumerable<MapTriggerKeyboard> KeyboardTriggers => Mappings.Select(m => m.Trigger).OfType<MapTriggerKeyboard>().Distinct();

        /// <summary>
        /// A local shadow replaces the inherited mapping of the same trigger; otherwise the first
        /// mapping of the trigger wins. Null when the trigger is not mapped.
        /// </summary>
        public Mapping Find(MapTriggerBase trigger)
        {
            var mappings = Mappings.Where(m => Equals(m.Trigger, trigger)).ToList();
            return mappings.FirstOrDefault(m => m.IsLocalShadow) ?? mappings.FirstOrDefault();
        }
    }
}
