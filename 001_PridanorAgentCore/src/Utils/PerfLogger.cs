/*
 * Times a method from construction to disposal, for use in a using block, and writes one info line
 * with the elapsed milliseconds and the UTC exit time.
 */
using System;
using System.Diagnostics;
using Pridanor.Agent.Core.Commands;
using Pridanor.Agent.Core.Extensions;

namespace Pridanor.Agent.Core.Utils
{
	public class PerfLogger : IDisposable
	{
		private readonly ICommand command;
		private readonly string method;
		private readonly ILogger logger;
		private readonly Stopwatch stopwatch;

		/// <summary>
		/// Use for lambda functions
		/// </summary>
		/// <param name="command"></param>
		/// <param name="method"></param>
		/// <param name="logger"></param>
		public PerfLogger(ICommand command, string method, ILogger logger)
			: this(method, logger)
		{
			// Runs after the chained constructor has already started the stopwatch and validated
			// method and logger.
			command.ThrowOnNull(() => command);

			this.command = command;
		}

		/// <summary>
		/// Use for lambda functions
		/// </summary>
		/// <param name="method"></param>
		/// <param name="logger"></param>
		public PerfLogger(string method, ILogger logger)
		{
			method.ThrowOnNullOrWhiteSpace(() => method);
			logger.ThrowOnNull(() => logger);

			this.method = method;
			this.logger = logger;

			this.stopwatch = new Stopwatch();
			this.stopwatch.Start();
		}

		#region IDisposable Members

		/// <summary>
		/// Logs execution time.
		/// </summary>
		public void Dispose()
		{
		    // Stopping the watch below makes any later Dispose call return here, so the message is
		    // logged once.
		    if (this.stopwatch == null || !this.stopwatch.IsRunning)
		    {
                return;
		    }

		    var utcNow = DateTime.UtcNow;

		    const string format = "yyyy-MM-ddTHH:mm:ssZ";
		    var date = utcNow.ToString(format);

		    this.stopwatch.Stop();

		    // With a command the text reads like "Cmd.Run method exited at ..."; otherwise the
		    // method name stands alone, because a null format argument prints as empty.
		    var commandName = this.command != null
		        ? this.command.CommandName + "."
		        : null;

            string message = string.Format("{0}{1} method exited at {2}.  Total execution time was {3} ms",
                commandName,
                this.method,
                date,
                this.stopwatch.Elapsed.TotalMilliseconds);

			logger.WriteInfo(message);
		}

		#endregion
	}
}
