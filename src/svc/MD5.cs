/*
 * Computes an MD5 digest with the platform hasher, disposed after each call, and spells its 16
 * bytes as 32 hex digits.
 */
using System.Text;

namespace epass.svc
{
    public class MD5
    {
        /// <summary>
        /// Lowercase hex MD5 of the string's UTF-8 bytes.
        /// </summary>
        public static string getMD5(string text)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hash)
                {
                    // "x2" writes two digits per byte and keeps the leading zero, so byte 10
                    // becomes "0a".
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
