/*
 * Shapes the JSON event messages exchanged with clients, serializing the name as "event". Create
 * makes an outgoing event with a random id, and CreateFromJson reads an incoming one from a JSON
 * object.
 */
using Pridanor.Agent.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Pridanor.Agent.Core
{
	public class FetchEvent
	{
		[JsonProperty("event")]
		public string eventName { get; set; }
		public int eventId { get; set; }
		public string sessionId { get; set; }
		public object data { get; set; }

		private FetchEvent()
		{

		}

		// Used for server initiated events to clients
		public static FetchEvent Create(string eventName, string sessionId = "", object data = null)
		{
			sessionId.ThrowOnNullOrWhiteSpace(() => sessionId);

			var random = new Random();
			// Ids are drawn from 0 to 99999, so they are not guaranteed unique.
			var eventId = random.Next(100000);
			return new FetchEvent
			{
				eventId = eventId,
				sessionId = sessionId,
				eventName = eventName,
				data = data
			};
		}

        // Used for client events sent to the server
        public static FetchEvent CreateFromJson(string json)
		{
			// Requires an "event" key holding a string and a "data" key, or the indexer or cast
			// throws. Nested JSON objects stay as Json.NET token objects in data.
			var jsonData = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);

			var eventId = ParseEventId(jsonData);
			var sessionId = ParseSessionId(jsonData);
			return new FetchEvent
			{
				sessionId = sessionId,
				eventId = eventId,
				eventName = (string)jsonData["event"],
				data = jsonData["data"]
			};
		}

		private static string ParseSessionId(Dictionary<string, object> jsonData)
		{
			string sessionId = null;
			object sessionIdObj = null;
			if (jsonData.TryGetValue("sessionId", out sessionIdObj))
			{
				if(sessionIdObj != null)
				{
					sessionId = sessionIdObj.ToString();
				}
			}

			return sessionId;
		}

		private static int ParseEventId(Dictionary<string, object> jsonData)
		{
			object eventObj = null;
			// -1 marks an absent eventId; a present value is parsed from its text, so 42 and "42"
			// both give 42.
			int eventId = -1;
			if (jsonData.TryGetValue("eventId", out eventObj))
			{
				int.TryParse(eventObj.ToString(), out eventId);
			}

			return eventId;
		}
	}
}
