/*
 * Turns any object into a gzip-compressed JSON request body. It serializes the object to JSON,
 * encodes it as UTF-8, compresses it into a memory stream and wraps that stream as HTTP content
 * with JSON type, gzip encoding and exact length headers.
 */
using Ionic.Zlib;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace BelbeTro.Mobile.Code
{
    public class GzipCompression
    {
        public static StreamContent Compress(Object message)
        {
            var json = JsonConvert.SerializeObject(message);

            var rawData = Encoding.UTF8.GetBytes(json);

            var compressedStream = new MemoryStream();

                //Create a compressed stream
                using (var compressionStream = new System.IO.Compression.GZipStream(compressedStream, System.IO.Compression.CompressionMode.Compress, true))
                {
                    // The gzip stream is opened with leaveOpen true, so disposing it writes the
                    // gzip footer without closing the memory stream the content still needs.
                    compressionStream.Write(rawData, 0, rawData.Length);
                }

            // Rewind so the content is read from the first compressed byte, not from the end where
            // writing left it.
            compressedStream.Position = 0;

            //Create a new stream over the compressed result
            var response = new StreamContent(compressedStream)
            {
                Headers =
                     {
                        ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json"),
                        ContentEncoding = { "gzip" },
                        ContentLength = compressedStream.Length
                     }
            };
            return response;
        }
    }
}
