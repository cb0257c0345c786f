/*
 * Decrypts text whose UTF-16 characters carry AES-128 ECB blocks, eight characters per 16-byte
 * block, and returns the first length characters of the result.
 */
using System.Security.Cryptography;

namespace Pridanor.Agent
{
    internal class AesCipher
    {
        public static string ApplyCipher(string cipherText, string key, int blockCount, int length)
        {
            char[] chars = cipherText.ToCharArray();
            char[] keyChars = key.ToCharArray();

            // The key is made of the first eight characters, low byte first.
            byte[] keyBytes = new byte[16];
            // The key string must hold at least eight characters.
            for (int i = 0; i < 8; i++)
            {
                keyBytes[2 * i] = (byte)keyChars[i];
                keyBytes[2 * i + 1] = (byte)(keyChars[i] >> 8);
            }

            // Each character fills two bytes low byte first, so blockCount 2 reads 16 characters
            // into 32 bytes.
            byte[] input = new byte[16 * blockCount];
            for (int i = 0; i < 8 * blockCount; i++)
            {
                input[2 * i] = (byte)chars[i];
                input[2 * i + 1] = (byte)(chars[i] >> 8);
            }

            byte[] output = new byte[input.Length];
            // With blockCount 0, the text is returned unchanged, cut to length.
            if (input.Length > 0)
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Mode = CipherMode.ECB;
                    // Input is always whole blocks, so no padding is needed.
                    aes.Padding = PaddingMode.None;
                    aes.Key = keyBytes;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        output = decryptor.TransformFinalBlock(input, 0, input.Length);
                    }
                }
            }

            for (int i = 0; i < 8 * blockCount; i++)
            {
                // Characters beyond 8 * blockCount keep their values.
                chars[i] = (char)(output[2 * i] | output[2 * i + 1] << 8);
            }

            return new string(chars, 0, length);
        }
    }
}
