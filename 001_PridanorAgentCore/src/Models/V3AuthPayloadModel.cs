/*
 * Request body shape for a V3 challenge: a data object whose attributes hold the challenge, the
 * role and the key-set fields.
 */
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Models
{

    public class V3AuthPayloadModel
    {
        public Data data { get; set; }

        public V3AuthPayloadModel(string oneTimeChallenge, string role)
        {
            // Only type, oneTimeChallenge and role are filled here; id, uploaderKeysetName,
            // revokedKeysetNames and signedToken stay null until a caller sets them.
            data = new Data();
            data.attributes = new Attributes();
            data.type = "challenges";
            data.attributes.oneTimeChallenge = oneTimeChallenge;
            data.attributes.role = role;
        }
    }

    public class Data
    {
        public string id { get; set; }
        public string type { get; set; }
        public Attributes attributes { get; set; }
    }

    public class Attributes
    {
        public string oneTimeChallenge { get; set; }
        public string uploaderKeysetName { get; set; }
        public List<string> revokedKeysetNames { get; set; }
        public string role { get; set; }
        public string signedToken { get; set; }
    }
}
