using System;

namespace Pridanor.Agent.Core
{
	/// <summary>
	/// Class that holds Constants specific to Agent.Core, e.g. version numbers.
	/// </summary>
	public class VersionConstants
	{
		/// <summary>
		/// Const values are copied into callers, so changes need their recompilation.
		/// </summary>
		public const String APP_VERSION_WIN = "4.8.0";
		public const String APP_VERSION_MAC = "4.8.0";
	}
}
