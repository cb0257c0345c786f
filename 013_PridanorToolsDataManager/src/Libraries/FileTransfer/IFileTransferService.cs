using Pridanor.Common.Data;

namespace Pridanor.FileTransfer
{
    /// <summary>
    /// The file-transfer operations of a server, as TransferWorker uses them. Each takes and returns one
    /// step of the transfer (XFileTransfer).
    /// </summary>
    public interface IFileTransferService
    {
        XFileTransfer BeginFileTransferToServer(XOnlineContext context, XFileTransfer xFileTransfer);

        XFileTransfer SendFileToServer(XOnlineContext context, XFileTransfer xFileTransfer);

        XFileTransfer EndFileTransferToServer(XOnlineContext context, XFileTransfer xFileTransfer);

        XFileTransfer AbortFileTransferToServer(XOnlineContext context, XFileTransfer xFileTransfer);

        XFileTransfer BeginFileTransferToClient(XOnlineContext context, XFileTransfer xFileTransfer);

        XFileTransfer SendFileToClient(XOnlineContext context, XFileTransfer xFileTransfer);

        XFileTransfer EndFileTransferToClient(XOnlineContext context, XFileTransfer xFileTransfer);

        XFileTransfer AbortFileTransferToClient(XOnlineContext context, XFileTransfer xFileTransfer);
    }
}
