/*
 * Byte enum of self-diagnostic outcomes; an unset field defaults to None, not Passed.
 */
namespace Pridanor.Receiver.Common
{
	public enum SelfDiagnosticResult : byte
	{
		None,
		Passed,
		Failed
	}
}
