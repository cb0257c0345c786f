/*
 * Parses a JSON message with "eventId", "event" and "data" keys into typed properties. The id is
 * read through its string form and int.Parse, so both 7 and "7" give 7. A missing key makes the
 * dictionary indexer throw. Object-valued data is converted to a plain dictionary.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Pridanor.Fetch.Core.Communications
{
    public class PluginEvent
    {
        public int EventId { get; set; }
        public string EventName { get; set; }
        public object Data { get; set; }

        public PluginEvent(string json)
        {
            var message = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            // The JSON text "null" gives a null message and leaves every property at its default.
            if (message != null)
            {

                var eventId = message["eventId"].ToString();
                EventId = int.Parse(eventId);
                EventName = (string)message["event"];
                var data = message["data"];
                Data = data;

                EnsureDataSerialization();
            }
        }

        private void EnsureDataSerialization()
        {
            // Only a nested JSON object is converted. Arrays and scalars stay as Json.NET produced
            // them.
            if (Data != null && Data is JObject)
            {
                string str = Data.ToString();
                Data = JsonConvert.DeserializeObject<Dictionary<string, object>>(str);
            }
        }
    }
}
