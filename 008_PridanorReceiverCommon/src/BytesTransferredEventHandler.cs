/*
 * Callback type for IReceiverApi byte read and write listeners, taking a buffer and a length.
 */
namespace Pridanor.Receiver.Common
{
    public delegate void BytesTransferredEventHandler(byte[] bytes, int length);
}
