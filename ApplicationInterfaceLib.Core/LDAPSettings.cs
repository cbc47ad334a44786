/*
 * Holds a domain, carried with SSO user updates as LdapSettings.
 */
namespace ApplicationInterfaceLib.Core
{
    public class LDAPSettings
    {
        public string Domain;
    }
}
