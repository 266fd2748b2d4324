/*
 * Hashes text or bytes with MD5 or SHA-1 and returns the digest as lowercase hex, two characters
 * per byte: 32 characters for MD5, 40 for SHA-1. Any method other than MD5 uses SHA-1, and text is
 * encoded as UTF-8 before hashing.
 */
using System.Security.Cryptography;
using System.Text;

namespace Privenex.Utilidades.General
{
    public enum MetodoHashEnum
    {
        MD5,
        SHA1
    }

    public static class SeguridadUtils
    {
        /// <summary>Hash en hexadecimal (minúsculas) del texto en UTF-8.</summary>
        public static string ObtenerHashString(string Texto, MetodoHashEnum Metodo)
        {
            return ObtenerHashString(Encoding.UTF8.GetBytes(Texto), Metodo);
        }

        public static string ObtenerHashString(byte[] Bytes, MetodoHashEnum Metodo)
        {
            using (HashAlgorithm algoritmo = Metodo == MetodoHashEnum.MD5 ? (HashAlgorithm)MD5.Create() : SHA1.Create())
            {
                StringBuilder hash = new StringBuilder();
                foreach (byte b in algoritmo.ComputeHash(Bytes))
                    hash.Append(b.ToString("x2"));
                return hash.ToString();
            }
        }
    }
}
