/*
 * Provides correction alternatives through one lazily created shared instance, but preloading does
 * nothing and every request returns an empty array.
 */
using System.Reflection;
using log4net;
using SelsaLia.Core.Correction;

using ApplicationInterfaceLib.Core;

namespace SelsaLia.Core.WelreVan
{
    public class WelreVanSpell : ICorrectionAlternativesProvider
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static WelreVanSpell singleton = null;

        /// <summary>
        /// Creates the instance on first call; the protected constructor leaves this method and
        /// subclasses as the only ways to build one.
        /// </summary>
        public static WelreVanSpell GetSingleton()
        {
            if (singleton == null)
            {
                singleton = new WelreVanSpell();
            }
            return singleton;
        }

        protected WelreVanSpell()
        {
        }

        public void PreloadDictionary()
        {
        }

        public string[] GetAlternatives(string leftContext, string selectedText, string rightContext, int altN)
        {
            return new string[0];
        }
    }
}
