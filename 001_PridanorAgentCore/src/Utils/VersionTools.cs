using Pridanor.Agent.Core.Extensions;
using System;
using System.Reflection;

namespace Pridanor.Agent.Core.Utils
{
	public static class VersionTools
	{
		public static string GetSemanticVersion(Assembly assembly)
		{
			assembly.ThrowOnNull(() => assembly);

			var version = assembly.GetName().Version;
			return String.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
		}
	}
}
