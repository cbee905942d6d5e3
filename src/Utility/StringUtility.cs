/*
 * MD5 of a string's UTF-8 bytes, and lowercase hex of a byte array; chaining both gives a
 * 32-character digest string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Moonlit.Utility
{
    public static class StringUtility
    {
        public static byte[] Md5(string value)
        {
            return MD5.HashData(Encoding.UTF8.GetBytes(value));
        }

        public static string ToHexString(this byte[] bytes)
        {
            return Convert.ToHexStringLower(bytes);
        }
    }
}
