/*
 * Decrypts a slice of a byte array, given by offset and length, using an initialization vector.
 */
namespace Pridanor.Receiver.Secure
{
    public interface IDataDecrypter
    {
        byte[] Decrypt(byte[] encrypted, byte[] iv, int offset, int length);
    }
}
