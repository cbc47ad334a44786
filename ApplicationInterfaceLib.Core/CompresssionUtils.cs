/*
 * Converts strings to and from Base64 text of their gzip-compressed UTF-8 bytes, so compressed
 * data can be kept in string properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ApplicationInterfaceLib.Core
{
    public class CompresssionUtils
    {
        private const int ChunkSize = 32768;

        public static string Compress(string data)
        {
            byte[] byteData = Encoding.UTF8.GetBytes(data.ToCharArray());

            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so the MemoryStream can still be read after Close, which flushes
            // the last gzip data; reading it before Close would give incomplete output.
            GZipStream gzip = new GZipStream(ms, CompressionMode.Compress, true);
            gzip.Write(byteData, 0, byteData.Length);
            gzip.Close();

            return Convert.ToBase64String(ms.ToArray());
        }

        public static string DeCompress(string encodedBinaryData)
        {
            byte[] byteData = Convert.FromBase64String(encodedBinaryData);

            var result = new List<byte>();
            using (var zipped = new GZipStream(new MemoryStream(byteData), CompressionMode.Decompress)) {
                var tempBuffer = new byte[ChunkSize];
                int chunkSize;
                // Reads up to 32768 bytes per pass until Read returns 0 at the end of the stream.
                while ((chunkSize = zipped.Read(tempBuffer, 0, tempBuffer.Length)) > 0) {
                    result.AddRange(tempBuffer.Take(chunkSize));
                }
            }

            return Encoding.UTF8.GetString(result.ToArray());
        }
    }
}
