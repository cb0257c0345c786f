/*
 * Holds two shared Json.NET settings objects, built once in the static constructor, that differ
 * only in indentation. Both write ISO dates, keep each DateTime's kind on round trip, leave
 * date-like strings as strings when reading, and fill missing members with default values.
 */
using Newtonsoft.Json;
namespace Pridanor.Receiver.Common
{
	public static class JsonSettings
	{
		public static JsonSerializerSettings DefaultJsonSettings;

		public static JsonSerializerSettings DefaultJsonSettingsUnindented;

		static JsonSettings()
		{
			DefaultJsonSettings = new JsonSerializerSettings
			{
				DateFormatHandling = DateFormatHandling.IsoDateFormat,
				DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
				DateParseHandling = DateParseHandling.None,
				DefaultValueHandling = DefaultValueHandling.Populate,
				Formatting = Formatting.Indented
			};
			DefaultJsonSettingsUnindented = new JsonSerializerSettings
			{
				DateFormatHandling = DateFormatHandling.IsoDateFormat,
				DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
				DateParseHandling = DateParseHandling.None,
				DefaultValueHandling = DefaultValueHandling.Populate,
				Formatting = Formatting.None
			};
		}
	}
}
