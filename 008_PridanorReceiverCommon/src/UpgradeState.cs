/*
 * Byte-backed enum with three values for tracking an upgrade's state.
 */
using System.Runtime.CompilerServices;

namespace Pridanor.Receiver.Common
{
	internal enum UpgradeState : byte
	{
		/// <summary>
		/// Zero, so default-initialized fields start here.
		/// </summary>
		None,
		RetriesFailed,
		RFUpgradeComplete
	}
}
