/*
 * Holds a script's language and code, signs the code with DSA each time it is set, and stores the
 * Base64 signature. Validate checks the language and the code, and IsSameAs compares scripts by
 * signature and language. CloneAndWrapWithRunMethod copies the script and, for JScript and
 * VBScript, rewrites the code so it runs from a function named goMacroGo.
 */
using FDScriptingContract.Supporting;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace FDScriptingContract
{
    public class Script : IScript
    {
        private const string PRIVATE_KEY_XML = "<DSAKeyValue>YOUR_DSA_PRIVATE_KEY_XML</DSAKeyValue>";

        private string _code;

        public ScriptLanguage Language { get; set; }
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;

                // Cleared first, so empty code or any failure while signing leaves an empty
                // signature; the catch below discards the exception.
                Signature = string.Empty;
                if (!string.IsNullOrEmpty(_code))
                {
                    try
                    {
                        using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
                        {
                            // Keeps the imported key out of the key container; the signature
                            // covers the UTF-8 bytes of the code.
                            dsa.PersistKeyInCsp = false;
                            dsa.FromXmlString(PRIVATE_KEY_XML);
                            var fileAsBytes = Encoding.UTF8.GetBytes(_code);
                            var signatureBytes = dsa.SignData(fileAsBytes);

                            Signature = Convert.ToBase64String(signatureBytes, Base64FormattingOptions.None);
                        }
                    }
                    catch { }
                }
            }
        }

        public string Signature { get; set; }

        public Script() : this(ScriptLanguage.None, null) { }
        public Script(ScriptLanguage language, string code)
        {
            Language = language;
            Code = code;
        }

        /// <summary>
        /// Checked in order: no language, then a language other than VBScript or CSharp, then empty
        /// code.
        /// </summary>
        public ScriptValidationResult Validate()
        {
            if (Language == ScriptLanguage.None)
            {
                return ScriptValidationResult.MissingScriptLanguage;
            }

            if (Language != ScriptLanguage.None // for converting ScriptCompatability commands to dynamic commands, the language is none
                && Language != ScriptLanguage.VBScript
                && Language != ScriptLanguage.CSharp)
            {
                return ScriptValidationResult.ScriptLanguageNotSupported;
            }

            if (string.IsNullOrEmpty(Code))
            {
                return ScriptValidationResult.MissingScriptCode;
            }

            return ScriptValidationResult.Valid;
        }

        public IScript CloneDeep()
        {
            return new Script(Language, Code);
        }
        /// <summary>
        /// The code text itself is not compared; it counts only through Signature, which the Code
        /// setter derives from it.
        /// </summary>
        public bool IsSameAs(IScript script)
        {
            return script != null
                    && Signature == script.Signature
                    && Language == script.Language;
        }

        public IScript CloneAndWrapWithRunMethod()
        {
            var clone = CloneDeep();

            switch (Language)
            {
                case ScriptLanguage.JScript:
                    // The original code is pasted inside goMacroGo after a guard that calls run
                    // with the same three arguments when run is a function. Function declarations
                    // are hoisted, so a run defined later in the pasted code is already callable
                    // at the guard.
                    clone.Code = "function goMacroGo(parameterizedCommandData, scriptUtils, variables){\r\n" +
                                 "  if (typeof run === 'function') { \r\n" +
                                 "    run(parameterizedCommandData, scriptUtils, variables);\r\n" +
                                 "  }" + Code + Environment.NewLine +
                                 "}";
                    break;
                case ScriptLanguage.VBScript:
                    // Replaces a header line such as function run(a, b) with the goMacroGo header,
                    // ignoring case. Code without the text function run is instead wrapped whole
                    // between a new header and end function.
                    clone.Code = Regex.Replace(clone.Code, @"function run\s?\(.*\)\s*\r?\n", "function goMacroGo(variablesJson, scriptUtils, variables)" + Environment.NewLine, RegexOptions.IgnoreCase);

                    if (Code.IndexOf("function run", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        clone.Code = "function goMacroGo(variablesJson, scriptUtils, variables)" + Environment.NewLine +
                                         Code + Environment.NewLine +
                                         "end function";
                    }

                    break;
                // IEFunction, CSharp and any other language get an unchanged copy.
                case ScriptLanguage.IEFunction:
                    break;
                case ScriptLanguage.CSharp:
                    break;
            }
            return clone;
        }
    }
}
