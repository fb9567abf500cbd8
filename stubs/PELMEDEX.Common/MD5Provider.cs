// Stand-in for PELMEDEX.Security.Cryptography.MD5Provider: the MD5 hash of a stream's contents.
using System.IO;
using System.Security.Cryptography;

namespace PELMEDEX.Security.Cryptography
{
    public static class MD5Provider
    {
        /// <summary>
        /// Computes the MD5 hash of the stream, read from its current position to its end.
        /// </summary>
        public static byte[] ComputeHash(Stream stream)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(stream);
            }
        }
    }
}
