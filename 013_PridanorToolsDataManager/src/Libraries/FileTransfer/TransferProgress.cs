using System;

namespace Pridanor.FileTransfer
{
    public enum TransferDirection
    {
        /// <summary>
        /// From the server to this client.
        /// </summary>
        In,

        /// <summary>
        /// From this client to the server.
        /// </summary>
        Out,
    }

    public enum TransferState
    {
        Initiating,
        Sending,
        Finishing,
        Complete,
        Aborted,
    }

    public class TransferProgressEventArgs : EventArgs
    {
        public TransferProgressEventArgs(int percentage, TransferState state)
        {
            this.Percentage = percentage;
            this.State = state;
        }

        /// <summary>
        /// 0 - 100.
        /// </summary>
        public int Percentage { get; private set; }

        public TransferState State { get; private set; }
    }
}
