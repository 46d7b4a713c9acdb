/*
 * Chooses decrypting or encrypting; Decrypt is 0, Crypt is 1.
 */
namespace Crypt
{
    public enum CryptMode
    {
        Decrypt,
        Crypt,
    }
}
