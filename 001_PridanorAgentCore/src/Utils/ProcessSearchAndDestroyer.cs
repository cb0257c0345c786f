using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Pridanor.Agent.Core.Utils
{
	public class ProcessSearchAndDestroyer
	{
		private readonly IProcessHelper processHelper;
		private readonly ILogger logger;

		public ProcessSearchAndDestroyer(IProcessHelper processHelper, ILogger logger)
		{
			processHelper.ThrowOnNull(() => processHelper);
			logger.ThrowOnNull(() => logger);

			this.processHelper = processHelper;
			this.logger = logger;
		}

		/// <summary>
		/// Attempt to disable running processes from a list of search criteria.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns>True if able to handle all processes, false otherwise.</returns>
		public bool DisableRunning(List<ProcessFilterItem> filter)
		{
			bool success = true;

			filter.ThrowOnNull(() => filter);

			List<ProcessSearchResult> searchResults = this.FindRunning(filter);
			foreach (var searchResult in searchResults)
			{
				if (!TryKillProcess(searchResult.id))
				{
					this.logger.WriteInfo(String.Format("Unable to kill process: {0}, id {1}.  Attempting to kill as a service.", searchResult.name, searchResult.id));

					if (!this.processHelper.TryKillProcessAsService(searchResult.id))
					{
						success = false;
					}
				}
				else
				{
					this.logger.WriteInfo(String.Format("Successfully killed process: {0}, id {1}", searchResult.name, searchResult.id));
				}
			}
			return success;
		}

		/// <summary>
		/// Given a list of search criteria, find all running processes matching at least one item in list.  Stops at
		/// the first match for each item.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		public List<ProcessSearchResult> FindRunning(List<ProcessFilterItem> filter)
		{
			filter.ThrowOnNull(() => filter);

			SimpleProcessInfo[] processes = this.processHelper.GetRunningProcesses();
			List<ProcessSearchResult> searchResults = new List<ProcessSearchResult>();

			foreach (ProcessFilterItem item in filter)
			{
				foreach (SimpleProcessInfo process in processes)
				{
					ProcessSearchResult result = this.GetSearchResultIfMatch(process.Id, item);

					if (result != null)
					{
						searchResults.Add(result);
						break;
					}
				}
			}

			return searchResults;
		}

		#region Private Methods

		/// <summary>
		/// Returns process info details if found otherwise, returns null.
		/// </summary>
		/// <param name="processId"></param>
		/// <param name="filterItem"></param>
		/// <returns></returns>
		private ProcessSearchResult GetSearchResultIfMatch(int processId, ProcessFilterItem filterItem)
		{
			string processName = null;
			ProcessSearchResult result = null;
			ProcessInfo resultProcessInfo = null;

			// if terminate the process id, all other details are no longer available.
			if (this.TryGetProcessName(processId, out processName))
			{
				var nameExpression = ProcessSearchAndDestroyer.BuildExpression(filterItem.nameTerm);
				var pathExpression = ProcessSearchAndDestroyer.BuildExpression(filterItem.executablePathTerm);
				var commandExpression = ProcessSearchAndDestroyer.BuildExpression(filterItem.commandLineTerm);

				// if name match, attempt to get details.
				bool matchFound = nameExpression.Match(processName).Success &&
								  this.processHelper.TryGetProcessInfo(processId, out resultProcessInfo);

				if (matchFound)
				{
					// if the executable path filter term wasn't empty then verify the process match matched...if not then fail
					if (pathExpression.IsNotNull() && resultProcessInfo.ExecutablePath.IsNotNull() &&
						!pathExpression.Match(resultProcessInfo.ExecutablePath).Success)
					{
						return null;
					}

					// do not kill processes that match a command line exclusion.  Example, tomcat relies upon java.  do not kill java
					// where the command line is tomcat related.  Basically it is exclusion of processes with the same name
					if (commandExpression.IsNotNull() && resultProcessInfo.CommandLine.IsNotNull() &&
						commandExpression.Match(resultProcessInfo.CommandLine).Success)
					{
						return null;
					}

					result = new ProcessSearchResult(filterItem, resultProcessInfo);
				}
			}

			return result;
		}

		private static Regex BuildExpression(string searchTerm)
		{
			Regex exp = null;

			if (!searchTerm.IsNullOrWhiteSpace())
			{
				exp = new Regex(searchTerm, RegexOptions.IgnoreCase);
			}

			return exp;
		}

		private bool TryGetProcessName(int processId, out string processName)
		{
			processName = null;

			try
			{
				processName = Process.GetProcessById(processId).ProcessName;
				return true;
			}
			catch (Exception e)
			{
				this.logger.WriteWarning(String.Format("Error getting name for process Id {0}, Exception: {1}", processId, e.Message));
				return false;
			}
		}

		private bool TryKillProcess(int processId)
		{
			string name = "";

			try
			{
				var process = Process.GetProcessById(processId);
				name = process.ProcessName;

				if (process != null && !process.HasExited)
					process.Kill();

				return true;
			}
			catch (Exception e)
			{
				string message = String.Format("unable to disable process name: {0}, id: {1}", name, processId);
				this.logger.WriteError(message, e);
				return false;
			}
		}

		#endregion

	}
}
