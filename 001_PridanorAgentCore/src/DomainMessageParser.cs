/*
 * Builds and parses the text form of a domain message,
 * "domain=<d>?payload=<json>?certificate_id=<id>", where the payload segment is optional. The
 * payload holds Json.NET-serialized key/value pairs. TryParse needs the domain and certificate id
 * keys, and it fails when a payload is present but isn't valid JSON, logging the error.
 */
using Pridanor.Agent.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pridanor.Agent.Core
{
	public class DomainMessageParser
	{
		public const string DOMAIN_KEY = "domain";
		public const string PAYLOAD_KEY = "payload";
		public const string CERTIFICATE_ID_KEY = "certificate_id";
		private ILogger logger;

		public DomainMessageParser(ILogger logger)
		{
			logger.ThrowOnNull(() => logger);
			this.logger = logger;
		}

		public static string GetRawMessageFormat(string domain, Dictionary<string, object> payload, string certificateId)
		{
			domain.ThrowOnNullOrWhiteSpace(() => domain);
			certificateId.ThrowOnNullOrWhiteSpace(() => certificateId);
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0}={1}", DOMAIN_KEY, domain);
			if (payload != null)
			{
				var json = JsonConvert.SerializeObject(payload);
				sb.AppendFormat("?{0}={1}", PAYLOAD_KEY, json);
			}
			sb.AppendFormat("?{0}={1}", CERTIFICATE_ID_KEY, certificateId);
			return sb.ToString();
		}

		public bool TryParse(string rawMessage, out DomainMessage domainMessage)
		{
			domainMessage = null;
            if (rawMessage.IsNullOrWhiteSpace())
                return false;

			if (TryParseDomain(rawMessage, out string domain)
				&& TryParseCertIdName(rawMessage, out string certId)
				&& TryParsePayload(rawMessage, out Dictionary<string, object> payload))
			{
				domainMessage = new DomainMessage(domain, payload, certId, rawMessage);
			}

			return domainMessage != null;
		}

		private bool TryParseDomain(string message, out string domain)
		{
			return TryGetValue(message, DOMAIN_KEY, out domain);
		}

		private bool TryParseCertIdName(string message, out string certificateId)
		{
			return TryGetValue(message, CERTIFICATE_ID_KEY, out certificateId);
		}

		private bool TryParsePayload(string message, out Dictionary<string, object> payload)
		{
			payload = null;
            string payloadStr = "";

			// An absent payload key, an empty value or the JSON literal null all succeed with a
			// null payload.
			if (!TryGetValue(message, PAYLOAD_KEY, out payloadStr))
				return true;

			try
			{
                if (!payloadStr.IsNullOrWhiteSpace())
                {
                    payload = JsonConvert.DeserializeObject<Dictionary<string, object>>(payloadStr);
                }
                return true;
			}
			catch (Exception ex)
			{
				string errorMessage = $"unable to parse domain message json payload '{payloadStr}'";

				logger.WriteError(errorMessage, ex);
				return false;
			}
		}

		/// <summary>
		/// Splits on '?', so a value containing '?' is cut off, except a payload, which runs up to the
		/// last certificate_id. Keys are matched by prefix, and the first match wins.
		/// </summary>
		private bool TryGetValue(string message, string key, out string value)
		{
			value = null;
			var parts = message.Split('?');

			if (parts.Count() > 0)
			{
				for (int i = 0; i < parts.Length; i++)
				{
					var part = parts[i];
					var tryKey = $"{key}=";
					if (part.StartsWith(tryKey))
					{
						value = part.Substring(tryKey.Length);
						if (key == PAYLOAD_KEY)
						{
							// Example: the split pieces "payload={"k":"v" and ""}" are rejoined
							// with '?' into payload={"k":"v?"} before the key prefix is cut off.
							int last = Array.FindLastIndex(parts, p => p.StartsWith($"{CERTIFICATE_ID_KEY}="));
							if (last > i)
								value = string.Join("?", parts, i, last - i).Substring(tryKey.Length);
						}
						return true;
					}
				}
			}

			return false;
		}
	}
}
