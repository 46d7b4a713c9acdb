/*
 * Converts between hex strings and byte arrays, splits strings into fixed-length pieces and hashes
 * text to a lowercase MD5 hex string. The methods are independent static helpers that share no
 * state.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Utils {
    public static class StringUtils {
        /// <summary>
        /// Fills result from pairs of hex digits and returns false on odd length or a bad pair.
        /// Result must already hold hex.Length / 2 bytes, and on failure any bytes decoded before
        /// the bad pair stay written.
        /// </summary>
        public static bool HexStringToByteArray(string hex, ref byte[] result) {
            if (hex.Length % 2 == 1) {
                return false;
            }

            int length = hex.Length / 2;
            for (int i = 0; i < length; i++) {
                string substring = hex.Substring(i * 2, 2);
                byte value;

                try {
                    value = Convert.ToByte(substring, 16);
                } catch (Exception ex) {
                    Debug.LogWarning(string.Format("HexStringToByteArray hex='{0}' exception: {1}", hex, ex.ToString()));
                    return false;
                }

                result[i] = value;
            }

            return true;
        }

        public static string ByteArrayToHexString(this byte[] array) {
            StringBuilder sb = new StringBuilder(array.Length * 2);
            foreach (byte b in array) {
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }

        public static string[] SplitString(string s, int partLength) {
            if (s.Length == 0) {
                return new string[0];
            }

            // Ceiling division, so length 5 with partLength 2 gives 4 / 2 + 1 = 3 pieces: "ab",
            // "cd", "e". partLength must be above zero.
            int pieceCount = (s.Length - 1) / partLength + 1;
            string[] array = new string[pieceCount];
            for (int i = 0; i < pieceCount; i++) {
                int start = i * partLength;
                int length = partLength;
                if (length > s.Length - start) {
                    length = s.Length - start;
                }
                array[i] = s.Substring(start, length);
            }
            return array;
        }

        public static string GetMD5(string src) {
            byte[] sor = Encoding.UTF8.GetBytes(src);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(sor);
            string strbuf = string.Empty;
            for (int i = 0; i < result.Length; i++) {
                // PadLeft keeps two digits per byte, so 10 becomes "0a" rather than "a".
                strbuf += Convert.ToString(result[i], 16).PadLeft(2, '0');
            }
            return strbuf.PadLeft(32, '0');
        }
    }
}
