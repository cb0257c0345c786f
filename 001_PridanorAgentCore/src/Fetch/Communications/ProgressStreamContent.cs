/*
 * Streams a byte array as an HTTP request body in fixed-size chunks, reporting after each chunk
 * how many bytes have been written out of the total. The total comes from TryComputeLength, which
 * always reports the full array length, so the body has a known Content-Length.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Fetch.Communications {
    public class ProgressStreamContent : HttpContent {
        private byte[] content;
        private Action<uint, uint, ReceiverAction> progress;
        private uint bufferSize;
        private const int BUFFER_SIZE = 4096;

        public ProgressStreamContent(byte[] content, Action<uint, uint, ReceiverAction> progress, uint bufferSize = BUFFER_SIZE) {
            this.content = content;
            this.progress = progress;
            this.bufferSize = bufferSize;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context) {
            return Task.Run(delegate () {
                var buffer = new byte[this.bufferSize];
                long sentLength;
                this.TryComputeLength(out sentLength);

                var read = 0;
                var length = 0;

                using (var inputStream = new MemoryStream(this.content)) {
                    // With 10000 bytes and the default 4096 buffer, the writes are 4096, 4096 and
                    // 1808 bytes and progress reports 4096, 8192 and 10000 of 10000; an empty
                    // array reports nothing.
                    while ((read = inputStream.Read(buffer, 0, buffer.Length)) > 0) {
                        stream.Write(buffer, 0, read);
                        stream.Flush();
                        length += read;
                        this.progress?.Invoke((uint)length, (uint)sentLength, ReceiverAction.TransferringDataToServer);
                    }
                }
                stream.Flush();
            });
        }

        protected override bool TryComputeLength(out long length) {
            length = this.content.Length;
            return true;
        }

        /// <summary>
        /// Returns the array passed to the constructor, not a copy.
        /// </summary>
        public byte[] GetData() {
            return this.content;
        }
    }
}
