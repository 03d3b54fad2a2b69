/*
 * Hashes text as UTF-8 with MD5 and returns the 16-byte digest as 32 lowercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace Common.utils
{
    public static class MD5Util
    {
        /// <summary>
        /// 32位MD5（小写十六进制）
        /// </summary>
        public static string GetMD5_32(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                // x2 pads each byte to two hex digits, e.g. 10 becomes 0a.
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
