/*
 * Describes the running client and serializes it to JSON with Newtonsoft, using the property names
 * as written. The version comes from a fallback chain in GetClientVersion, and the address from
 * the local host's fully qualified name. The user name comes from the session, or is the literal
 * string "null" when there is no session or login name.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ApplicationControl.Core.Profile {
    public class ClientInfo {
        // Fields need to stay in this order for wire format
        public string clientVersion { get; }
        public string clientDescription { get; }
        public string clientAddress { get; }
        public string clientUsername { get; }

        public ClientInfo(UserSessionDetails sessionDetails) {
            clientVersion = GetClientVersion();
            clientDescription = "FD";
            clientAddress = Util.GetLocalhostFqdn();
            clientUsername = sessionDetails?.LoginName ?? "null";
        }

        private static string GetClientVersion() {
            Assembly assembly = Assembly.GetExecutingAssembly();

            string assemblyPath = assembly.Location;
            // Location is empty when the assembly was not loaded from a file, so the file's
            // product version is read only when a real file exists; otherwise the informational
            // version, then the assembly version, then "unknown" are tried.
            if (!string.IsNullOrEmpty(assemblyPath) && File.Exists(assemblyPath)) {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assemblyPath);
                return fileVersionInfo.ProductVersion; // local build number stored in executable metadata
            }

            string informationalVersion = assembly
                                          .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                                          ?.InformationalVersion;
            if (!string.IsNullOrEmpty(informationalVersion)) {
                return informationalVersion;
            }

            return assembly.GetName().Version?.ToString() ?? "unknown";
        }

        public string ToJsonString() {
            return JsonConvert.SerializeObject(this);
        }
    }
}
