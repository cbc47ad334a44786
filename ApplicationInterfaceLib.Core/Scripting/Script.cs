/*
 * Holds script code with its language and signs the code with a DSA key each time Code is set,
 * keeping the Base64 signature in Signature. IsSameAs compares scripts by signature and language,
 * Validate checks that the language and code are usable, and CloneAndWrapWithRunMethod returns a
 * copy whose code defines a goMacroGo function.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace ApplicationInterfaceLib.Core.Scripting {
    public class Script : IScript {
        private const string PRIVATE_KEY_XML = "<DSAKeyValue>PRIVATE_KEY_PLACEHOLDER</DSAKeyValue>";

        private string _code;

        public ScriptLanguage Language { get; set; }

        public string Code {
            get => _code;
            set {
                _code = value;
                // Cleared first, so Signature stays empty when the code is null or empty or when
                // signing throws.
                Signature = string.Empty;
                if (!string.IsNullOrEmpty(_code)) {
                    try {
                        // PersistKeyInCsp false keeps the imported key out of the machine's key
                        // container.
                        using (var csp = new DSACryptoServiceProvider {PersistKeyInCsp = false}) {
                            csp.FromXmlString(PRIVATE_KEY_XML);
                            // The signature covers the exact UTF-8 bytes of the code.
                            var dataToSign = System.Text.Encoding.UTF8.GetBytes(_code);
                            var signedData = csp.SignData(dataToSign);
                            Signature = Convert.ToBase64String(signedData);
                        }
                    }
                    catch {
                        //this better not fail, but even if it does there is nothing the user can do, so fail silently
                    }
                }
            }
        }

        public string Signature { get; set; } //uses the Code setter above

        public Script() : this(ScriptLanguage.None, null) { }

        public Script(ScriptLanguage language, string code) {
            Language = language;
            Code = code;
        }

        public ScriptValidationResult Validate() {
            if (Language == ScriptLanguage.None) return ScriptValidationResult.MissingScriptLanguage;

            // Only VBScript and CSharp pass this check; JScript and IEFunction return
            // ScriptLanguageNotSupported.
            if (Language != ScriptLanguage.None && //not sure if this one is possible, but... not harmful.
                Language != ScriptLanguage.VBScript &&
                Language != ScriptLanguage.CSharp)
                return ScriptValidationResult.ScriptLanguageNotSupported;

            if (string.IsNullOrEmpty(Code)) return ScriptValidationResult.MisingScriptCode;
            return ScriptValidationResult.Valid;
        }

        public IScript CloneDeep() {
            // Passing Code through the constructor signs the copy anew instead of copying
            // Signature.
            return new Script(Language, Code);
        }

        /// <summary>
        /// Code itself is not compared, only Signature and Language.
        /// </summary>
        public bool IsSameAs(IScript script) {
            return script != null &&
                   Signature == script.Signature &&
                   Language == script.Language;
        }

        public IScript CloneAndWrapWithRunMethod() {
            var script = CloneDeep();
            switch (Language) {
                case ScriptLanguage.JScript: {
                    // The wrapper calls run with the goMacroGo arguments when the code defines a
                    // run function, and the original code is placed inside the wrapper body.
                    script.Code =
                        "function goMacroGo(parameterizedCommandData, scriptUtils, variables){\r\n" +
                        "  if (typeof run === 'function') { \r\n" +
                        "    run(parameterizedCommandData, scriptUtils, variables);\r\n" +
                        "  }" +
                        Code + Environment.NewLine +
                        "}";
                    break;
                }
                // The pattern allows at most one whitespace character before the parenthesis, so
                // "Function Run(a, b)" followed by a line break matches, but "function run  (a)"
                // does not.
                case ScriptLanguage.VBScript: {
                    // Replaces every "function run(...)" header line with the goMacroGo header,
                    // in any letter case, as VBScript reads keywords.
                    script.Code = Regex.Replace(script.Code, @"function run\s?\(.*\)\s*\r?\n", "function goMacroGo(variablesJson, scriptUtils, variables)" + Environment.NewLine, RegexOptions.IgnoreCase);
                    // When no "function run" text is present, the regex changed nothing, so the
                    // whole original code becomes the body of a new goMacroGo function.
                    if (Code.IndexOf("function run", StringComparison.OrdinalIgnoreCase) < 0) {
                        script.Code = "function goMacroGo(variablesJson, scriptUtils, variables)" + Environment.NewLine
                                      + Code + Environment.NewLine
                                      + "end function";
                    }
                    break;
                }
                // IEFunction and CSharp code is returned unchanged, as is code in any other
                // language.
                case ScriptLanguage.IEFunction: {
                    break;
                }
                case ScriptLanguage.CSharp: {
                    break;
                }
            }
            return script;
        }
    }
}
