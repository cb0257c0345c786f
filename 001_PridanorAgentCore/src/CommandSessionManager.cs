/*
 * Holds CommandSessions by session id; lookups never create one, so each session must be added
 * explicitly.
 */
namespace Pridanor.Agent.Core
{
	public class CommandSessionManager : SessionResourceCollection<CommandSession>
	{
		public CommandSession GetCommandSession(string sessionId)
		{
			return GetResource(sessionId, createIfNotFound: false);
		}

		public void AddCommandSession(CommandSession commandSession)
		{
			AddResource(commandSession);
		}
	}
}
