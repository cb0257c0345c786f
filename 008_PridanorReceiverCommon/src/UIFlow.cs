/*
 * Byte enum of UI flows; None, value zero, is the default.
 */
namespace Pridanor.Receiver.Common
{
	public enum UIFlow : byte
	{
		None,
		DownloadData,
		CheckStatus
	}
}
