/*
 * Turns a JSON array into ProcessFilterItem values and reports failure by returning false and
 * logging, not by throwing.
 */
using System;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using Newtonsoft.Json;

namespace Pridanor.Agent.Core
{
    public class ProcessFilterParser
    {
        private ILogger logger;

        public ProcessFilterParser(ILogger logger)
        {
            logger.ThrowOnNull(() => logger);
            this.logger = logger;
        }

        public bool TryParseArray(string filterJson, out ProcessFilterItem[] filter)
        {
            filter = null;
            if (!filterJson.IsNullOrWhiteSpace())
            {
                try
                {
                    filter = JsonConvert.DeserializeObject<ProcessFilterItem[]>(filterJson);
                    // Success needs a non-empty array with no null entries. "[]" or "[{...},
                    // null]" leave filter null and return false.
                    if (filter.Length == 0 || Array.Exists(filter, f => f.IsNull()))
                    {
                        filter = null;
                    }
                }
                catch (Exception ex)
                {
                    filter = null;
                    var message = $"filterJson did not specify a valid filter or could not be parsed {filterJson}.";
                    logger.WriteError(message, ex);
                }
            }
            // Blank input returns false without logging anything.
            return filter.IsNotNull();
        }
    }
}
