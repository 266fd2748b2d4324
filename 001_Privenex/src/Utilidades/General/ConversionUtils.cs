/*
 * Converts between Base64 text, byte arrays and streams. ConvertirDeStreamABytes copies from the
 * stream's current position to its end into a new array, so a stream already read to the end gives
 * an empty array. The stream passed in is left open.
 */
using System;
using System.IO;

namespace Privenex.Utilidades.General
{
    public static class ConversionUtils
    {
        public static byte[] ConvertirDeBase64ABytes(string Base64)
        {
            return Convert.FromBase64String(Base64);
        }

        public static Stream ConvertirDeBytesAStream(byte[] Bytes)
        {
            return new MemoryStream(Bytes);
        }

        public static byte[] ConvertirDeStreamABytes(this Stream Stream)
        {
            using (MemoryStream memoria = new MemoryStream())
            {
                Stream.CopyTo(memoria);
                return memoria.ToArray();
            }
        }

        public static string ConvertirDeBytesABase64(this byte[] Bytes)
        {
            return Convert.ToBase64String(Bytes);
        }
    }
}
