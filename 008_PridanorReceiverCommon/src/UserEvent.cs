/*
 * Byte enum of user event types; MaxValue is 5, one past Exercise.
 */
namespace Pridanor.Receiver.Common
{
	public enum UserEvent : byte
	{
		NullType,
		Carbs,
		Insulin,
		Health,
		Exercise,
		MaxValue
	}
}
