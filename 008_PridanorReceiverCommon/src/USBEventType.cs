/*
 * Byte enum of USB connect and disconnect events; None is zero.
 */
namespace Pridanor.Receiver.Common
{
	public enum USBEventType : byte
	{
		None,
		Connect,
		Disconnect
	}
}
