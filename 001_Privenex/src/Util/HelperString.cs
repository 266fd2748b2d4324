/*
 * Decodes Base64 into text by reading the decoded bytes as UTF-8; malformed Base64 throws
 * FormatException.
 */
using System;
using System.Text;

namespace Privenex.Util
{
    public static class HelperString
    {
        public static string fromBase64ToString(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
