/*
 * Round-trips byte arrays through Protect and Unprotect, each taking a salt.
 */
namespace ApplicationControl.Core
{
    public interface IDataProtection
    {
        byte[] Protect(byte[] data, byte[] salt);
        byte[] Unprotect(byte[] encryptedData, byte[] salt);
    }
}
