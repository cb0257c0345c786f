/*
 * Keeps one lazily created, process-wide HttpClient and uses it to stream a file download to disk
 * while computing the file's MD5. DownloadFile takes the client from Instance and sizes its read
 * buffer through GetBufferSize. Its single loop then writes, hashes and reports progress for each
 * chunk. ResetHttpClient swaps the shared client, which changes what every later Instance call and
 * download uses.
 */
using Pridanor.Agent.Core.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Pridanor.Agent.Core.Utils
{
    public class HttpClientHelper
    {
        public const uint ONEK = 1024;
        private static readonly int HTTPCLIENT_TIMEOUT_SECONDS = 60;
        /// <summary>
        /// Shared by all callers; created on first Instance access or replaced by ResetHttpClient.
        /// </summary>
        private static HttpClient httpClient;

        public static HttpClient Instance
        {
            get
            {
                if (httpClient == null)
                {
                    httpClient = new HttpClient();
                    httpClient.Timeout = TimeSpan.FromSeconds(HTTPCLIENT_TIMEOUT_SECONDS);
                }

                return httpClient;
            }

            private set { }
        }

        /// <summary>
        /// A null handler gives a client on the default handler. Instance returns whichever client
        /// this sets as is.
        /// </summary>
        public static void ResetHttpClient(HttpMessageHandler handler)
        {
            httpClient = (handler != null) ? new HttpClient(handler) : new HttpClient();
        }

        /// <summary>
        /// Downloads the file.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="localFileName">Name of the local file.</param>
        /// <param name="progress">progress delegate</param>
        /// <returns>The Base64 encoded MD5 hash of the downloaded file.</returns>
        public static async Task<String> DownloadFile(string url, string localFileName, Action<uint, uint, ReceiverAction> progress)
        {
            var httpClient = Instance;

            using (var md5 = MD5.Create())
            {
                // Returning once the headers arrive lets the body be read as a stream instead of
                // being buffered whole in memory.
                using (var rs = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    // -1 marks an unknown length, which selects the fixed 256K buffer below.
                    var contentLength = rs.Content.Headers.ContentLength ?? -1L;

                    using (var inputStream = await rs.Content.ReadAsStreamAsync())
                    using (var fs = System.IO.File.Create(localFileName))
                    {
                        var totalRead = 0L;
                        // For example, 2,000,000 bytes gives a tenth of 200,000, which is rounded
                        // up to 262,144; an unknown length uses 262,144 directly.
                        var bufferSize = (uint)(contentLength > 0 ? HttpClientHelper.GetBufferSize((uint)contentLength) : (1024 * 256));
                        var buffer = new byte[bufferSize];

                        md5.Initialize();

                        while (true)
                        {
                            var read = await inputStream.ReadAsync(buffer, 0, buffer.Length);
                            if (read > 0)
                            {
                                fs.Write(buffer, 0, read);
                                md5.TransformBlock(buffer, 0, read, null, 0);
                                totalRead += read;
                                progress?.Invoke((uint)totalRead, (uint)contentLength, ReceiverAction.DownloadingFirmwareImage);
                            }
                            else
                            {
                                // An empty final block completes the hash so md5.Hash can be read.
                                md5.TransformFinalBlock(buffer, 0, 0);
                                break;
                            }
                        }
                    }
                }

                return Convert.ToBase64String(md5.Hash);
            }
        }

        /// <summary>
        /// Calculates the chunk size based on file size
        /// Max size is 512K, min size is 128K
        /// </summary>
        private static uint GetBufferSize(uint totalSize)
        {
            var defaultSize = (1024 * 128);
            var maxSize = (1024 * 512);

            // Aims for about a tenth of the file per read; for example, 10 MiB gives 1,048,576.
            var tenOfTotal = totalSize / 10;

            // Files under 1,310,720 bytes get the 128K minimum.
            if (tenOfTotal < defaultSize)
                return (uint)defaultSize;

            // Value has to be a power of two of at least 128K
            uint twoTypeSize = 0;
            // Rounds the tenth up to the next power of two.
            twoTypeSize = (uint)Math.Pow(2, Math.Ceiling(Math.Log(tenOfTotal) / Math.Log(2)));

            // Caps the size; for example, the 10 MiB case becomes 524,288.
            if (twoTypeSize > maxSize)
                return (uint)maxSize;

            return twoTypeSize;
        }

    }
}
