using Pridanor.Agent.Core.Extensions;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Pridanor.Agent.Core.Utils
{
	/// <summary>
	/// Runs synchronous web requests using the .Net Framework's WebRequest class.
	/// </summary>
	public class WebRequestHelper
	{
		private ManualResetEventSlim wait = new ManualResetEventSlim(false);
		private ISessionContext sessionContext;

		private WebRequest Request { get; set; }

		public string ResponseData { get; private set; }

		private static string BuildRequestUrl(string host, string uriScheme, string path)
		{
			UriBuilder builder = new UriBuilder
			{
				Scheme = uriScheme,
				Host = host,
				Path = path
			};

			return builder.ToString();
		}

		/// <summary>
		/// Executes a web request and stores the trimmed response text in ResponseData.
		/// </summary>
		/// <param name="uri">Request uri</param>
		/// <param name="context">Session context</param>
		/// <param name="retry">Retry flag</param>
		public void RunRequestSynchronous(Uri uri, ISessionContext context, bool retry = false)
		{
			uri.ThrowOnNull(() => uri);
			context.ThrowOnNull(() => context);


			this.sessionContext = context;

			try
			{				
				Request = System.Net.WebRequest.Create(uri);

				using (var reader = new StreamReader(this.Request.GetResponse().GetResponseStream()))
				{
					this.ResponseData = reader.ReadToEnd().Trim();
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
