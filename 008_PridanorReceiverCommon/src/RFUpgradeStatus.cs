/*
 * Internal byte enum of RF upgrade outcomes; None is zero, the default value.
 */
namespace Pridanor.Receiver.Common
{
	internal enum RFUpgradeStatus : byte
	{
		None,
		RetriesFailed,
		RFUpgradeComplete
	}
}
