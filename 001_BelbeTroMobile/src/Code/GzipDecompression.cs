/*
 * Reads a response stream as gzip and returns its decompressed text.
 */
using Ionic.Zlib;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BelbeTro.Mobile.Code
{
    public class GzipDecompression
    {
        public static String Decompress(Task<System.IO.Stream> responseStream)
        {
            // Blocks on the stream task through Result. A body that isn't gzip throws here, and
            // ServiceBase catches that and reads the body as plain text instead.
            using (var compressionStream = new Ionic.Zlib.GZipStream(responseStream.Result, CompressionMode.Decompress, CompressionLevel.BestSpeed))
            {
                using (StreamReader reader = new StreamReader(compressionStream, Encoding.Default))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
