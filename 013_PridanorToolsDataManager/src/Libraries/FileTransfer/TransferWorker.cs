/*
 * Each step sent to the service is a new XFileTransfer carrying only the transfer id plus that
 * step's own fields, and the whole file is read into memory first. Begin's reply may set the chunk
 * size; replies to Send and End are not read. Any exception from Begin through End is reported as
 * Aborted after a best-effort Abort call, then rethrown to the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Pridanor.Common.Data;

namespace Pridanor.FileTransfer
{
    /// <summary>
    /// Sends a file to a server in chunks through an IFileTransferService: Begin (name, length), Send for
    /// each chunk (offset, data), End (SHA-256 hash of the file); a failure aborts the transfer on the
    /// server and is thrown on. TransferProgress reports each step.
    /// </summary>
    public class TransferWorker
    {
        /// <summary>
        /// 65,536 bytes; used when Begin returns null or a chunk size that is not positive.
        /// </summary>
        public const int DefaultChunkSize = 64 * 1024;

        private readonly Context m_context;
        private readonly Guid m_transferId;
        private readonly XFileInfo m_file;
        private readonly TransferDirection m_direction;

        public event EventHandler<TransferProgressEventArgs> TransferProgress;

        public TransferWorker(Context context, Guid transferId, XFileInfo file, TransferDirection direction)
        {
            m_context = context;
            m_transferId = transferId;
            m_file = file;
            m_direction = direction;
        }

        /// <summary>
        /// Sends the file (direction Out; this worker receives no files).
        /// </summary>
        public void Send(IFileTransferService fileTransferService)
        {
            if (m_direction != TransferDirection.Out)
            {
                throw new NotSupportedException("TransferWorker sends files only (TransferDirection.Out).");
            }

            XOnlineContext xContext = (XOnlineContext)m_context;
            // Read before the try: a missing or unreadable file throws to the caller without an
            // Abort call or an Aborted event.
            byte[] contents = File.ReadAllBytes(m_file.FilePath);

            try
            {
                DoReportProgress(0, TransferState.Initiating);
                XFileTransfer xBegin = DoCreateStep();
                xBegin.FileName = Path.GetFileName(m_file.FilePath);
                xBegin.FileLength = contents.Length;
                XFileTransfer xBeginResult = fileTransferService.BeginFileTransferToServer(xContext, xBegin);
                int chunkSize = ((xBeginResult != null) && (xBeginResult.ChunkSize > 0)) ? xBeginResult.ChunkSize : DefaultChunkSize;

                // E.g. 150,000 bytes in 65,536-byte chunks: offsets 0, 65,536 and 131,072, the
                // last chunk 18,464 bytes, progress 43, 87 and 100. An empty file skips the loop,
                // so End follows Begin directly and no division by zero occurs.
                for (int offset = 0; offset < contents.Length; offset += chunkSize)
                {
                    byte[] chunk = new byte[Math.Min(chunkSize, contents.Length - offset)];
                    Array.Copy(contents, offset, chunk, 0, chunk.Length);

                    XFileTransfer xChunk = DoCreateStep();
                    xChunk.Offset = offset;
                    xChunk.Data = chunk;
                    fileTransferService.SendFileToServer(xContext, xChunk);

                    // The 100L makes the product long; in int it would overflow once a file passes
                    // about 21 MB.
                    DoReportProgress((int)((offset + chunk.Length) * 100L / contents.Length), TransferState.Sending);
                }

                DoReportProgress(100, TransferState.Finishing);
                XFileTransfer xEnd = DoCreateStep();
                xEnd.FileLength = contents.Length;
                using (SHA256 sha = SHA256.Create())
                {
                    xEnd.Hash = Convert.ToBase64String(sha.ComputeHash(contents));
                }
                fileTransferService.EndFileTransferToServer(xContext, xEnd);

                DoReportProgress(100, TransferState.Complete);
            }
            catch (Exception)
            {
                // A failing Abort is swallowed so that the throw below passes on the original
                // exception with its stack trace.
                try
                {
                    fileTransferService.AbortFileTransferToServer(xContext, DoCreateStep());
                }
                catch (Exception)
                {
                }
                DoReportProgress(0, TransferState.Aborted);
                throw;
            }
        }

        /// <summary>
        /// A new object per step, so fields set for one step, such as Data or Hash, never reach
        /// another; only Id is common to all.
        /// </summary>
        private XFileTransfer DoCreateStep()
        {
            XFileTransfer xStep = new XFileTransfer();
            xStep.Id = m_transferId;
            return xStep;
        }

        private void DoReportProgress(int percentage, TransferState state)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot leave a null to invoke.
            EventHandler<TransferProgressEventArgs> handler = this.TransferProgress;
            if (handler != null)
            {
                handler(this, new TransferProgressEventArgs(percentage, state));
            }
        }
    }
}
