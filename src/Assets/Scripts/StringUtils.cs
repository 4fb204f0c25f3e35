/*
 * Hex, chunking and MD5 helpers for strings; ByteArrayToHexString and GetMD5 both write each byte
 * as two lowercase hex digits.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// The caller must allocate result with at least hex.Length/2 bytes. On a bad pair, false
        /// is returned and bytes already written stay. An empty string returns true.
        /// </summary>
        public static bool HexStringToByteArray(string hex, ref byte[] result)
        {
            if (hex.Length % 2 == 1)
                return false;

            int numberChars = hex.Length / 2;
            for (int i = 0; i < numberChars; i++)
            {
                var str = hex.Substring(i * 2, 2);
                byte val;
                try
                {
                    val = Convert.ToByte(str, 16);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(string.Format("HexStringToByteArray hex='{0}' exception: {1}", hex, e));
                    return false;
                }

                result[i] = val;
            }

            return true;
        }

        public static string ByteArrayToHexString(byte[] array)
        {
            var result = new StringBuilder(array.Length * 2);
            foreach (byte b in array)
            {
                // For example, {0x0A, 0xFF} gives "0aff".
                result.AppendFormat("{0:x2}", b);
            }
            return result.ToString();
        }

        public static string[] SplitString(this string s, int partLength)
        {
            if (s.Length == 0)
                return new string[0];

            // Ceiling division: "abcdefg" with a part length of 3 gives "abc", "def" and "g", and
            // the last part takes the remainder.
            var arrayLen = (s.Length - 1) / partLength + 1;
            string[] result = new string[arrayLen];

            for (int i = 0; i < arrayLen; i++)
            {
                int startOffset = i * partLength;
                int partLength1 = partLength;
                if (partLength1 > s.Length - startOffset)
                    partLength1 = s.Length - startOffset;
                result[i] = s.Substring(startOffset, partLength1);
            }

            return result;
        }

        /// <summary>
        /// MD5-хэш строки в шестнадцатеричном виде
        /// </summary>
        public static string GetMD5(string src)
        {
            var strPtr = Encoding.UTF8.GetBytes(src);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            var bi = md5.ComputeHash(strPtr);
            string resultMd5 = String.Empty;
            for (int i = 0; i < bi.Length; i++)
            {
                // Each of the 16 hash bytes becomes two hex digits, so the result already has 32
                // characters and the padding leaves it unchanged.
                resultMd5 += Convert.ToString(bi[i], 16).PadLeft(2, '0');
            }

            return resultMd5.PadLeft(32, '0');
        }
    }
}
