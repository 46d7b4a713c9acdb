/*
 * Turns strings into Base64 text and back by chaining UTF-8, GZip and CryptStream. Encryption
 * writes UTF-8 bytes through a maximum-level GZip stream into a Crypt-mode CryptStream over a
 * memory buffer, then Base64-encodes that buffer. Decryption reverses the chain, with a
 * Decrypt-mode CryptStream feeding a GZip reader. Both directions need the same key.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

namespace Crypt
{
    public static class CryptUtils
    {
        public static string EncryptString(string stringToEncrypt, ulong xorKey)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(stringToEncrypt);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (Stream outputStream = new CryptStream(memoryStream, CryptMode.Crypt, xorKey))
                {
                    using (GZipOutputStream zipStream = new GZipOutputStream(outputStream))
                    {
                        using (MemoryStream memoryStream2 = new MemoryStream(bytes))
                        {
                            // Disposing the GZip stream then writes its trailer without closing
                            // the CryptStream and memory buffer beneath it.
                            zipStream.IsStreamOwner = false;
                            zipStream.SetLevel(9);
                            memoryStream2.WriteTo(zipStream);
                        }
                    }
                }
                // Runs after the inner usings have ended, so the GZip trailer is already in the
                // buffer; GetBuffer can be longer than the data, so Length bounds it.
                string result = Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                return result;
            }
        }

        public static string DecryptString(string stringToDecrypt, ulong xorKey)
        {
            byte[] array = Convert.FromBase64String(stringToDecrypt);
            using (MemoryStream stream = new MemoryStream(array))
            {
                using (Stream stream2 = new CryptStream(stream, CryptMode.Decrypt, xorKey))
                {
                    using (GZipInputStream stream3 = new GZipInputStream(stream2))
                    {
                        using (StreamReader streamReader = new StreamReader(stream3, Encoding.UTF8))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
