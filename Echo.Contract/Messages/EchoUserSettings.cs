using System;
using System.Collections.Generic;

namespace Echo.Contract.Messages
{
    /// <summary>
    /// The user's effective settings, with the few the assistant reads directly pulled out.
    /// </summary>
    public class EchoUserSettings
    {
        public EchoUserSettings(Dictionary<string, string> settings)
        {
            Settings = settings;
        }

        public Dictionary<string, string> Settings { get; }

        public bool RunSilent { get; set; }

        public Uri CapdServicesBaseAddress { get; set; }

        public bool StoreNarrativeInCatalyst { get; set; }
    }
}
