using System.Collections.Generic;

namespace SelsaLia.Core.Echo
{
    /// <summary>
    /// Alert counts, keyed by name.
    /// </summary>
    public delegate void AlertCountEventHandler(Dictionary<string, int> data);
}
