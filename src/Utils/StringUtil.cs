/*
 * Hashes text to a hex digest: the text's UTF-8 bytes go through MD5, and each byte of the digest
 * becomes two hex digits.
 */
using System.Security.Cryptography;
using System.Text;

namespace checker_wps_addin.Utils
{
    public class StringUtil
    {
        /// <summary>
        /// MD5 of the text's UTF-8 bytes as 32 lowercase hex characters.
        /// </summary>
        public static string getMd5String(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder result = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    // The x2 format pads each byte to two lowercase digits, so a byte of 10 gives
                    // "0a" and not "a".
                    result.Append(b.ToString("x2"));
                }
                return result.ToString();
            }
        }
    }
}
