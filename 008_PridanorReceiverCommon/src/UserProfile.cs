namespace Pridanor.Receiver.Common
{
	/// <summary>
	/// Byte enum of user profiles, from None at 0 through Hyposafe at 5.
	/// </summary>
	public enum UserProfile : byte
	{
		None,
		Vibrate,
		Soft,
		Normal,
		Attentive,
		Hyposafe
	}
}
