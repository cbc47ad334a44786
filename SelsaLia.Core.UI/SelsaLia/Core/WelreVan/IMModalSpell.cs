/*
 * Declares an internal class with no members, fields or behavior.
 */
using log4net;

using ApplicationInterfaceLib.Core;

namespace SelsaLia.Core.WelreVan
{
    class IMModalSpell
    {
    }
}
