
using System.Linq;
using System.Security.Cryptography;

using log4net;

namespace DesktopDictation.EmrApplicationMonitoring
{
    /// <summary>
    /// There doesn't appear to be much here, but this could
    /// be bigger if we tried to model more about the state of EMR.
    /// But to make it bigger would require a great deal of deep
    /// domain knowledge we don't have, just from EHR.
    /// </summary>
    public class EmrUser
    {
        /// <summary>
        /// Only an identifier is kept for the user.
        /// </summary>
        public string Id { get; set; }
    }

    /// <summary>
    /// Identifies a visit in the realm of the target/EMR application.
    /// </summary>
    public class EmrVisit
    {
        /// <summary>
        /// A public field rather than a property, unlike EmrUser.Id.
        /// </summary>
        public string Id;
  }
}
