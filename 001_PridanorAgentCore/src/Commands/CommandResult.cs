/*
 * Outcome of a command run: complete with optional data, an error with a code and a formatted
 * message, or not complete when the work goes on asynchronously. Instances come only from the
 * static factories, since the constructor is private.
 */
using Pridanor.Agent.Core.Models;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Pridanor.Agent.Core.Commands
{
    public class CommandResult
    {
        public static CommandResult CreateAsAsync()
        {
            // Used when the final answer is sent later, as the install commands do through the
            // response adapter.
            return new CommandResult()
            {
                IsComplete = false
            };
        }

        public static CommandResult CreateAsError(string error, ResponseErrorCode code)
        {
            CommandResult res = new CommandResult()
            {
                IsComplete = true
            };
            
            string formattedError = FormatError(error, code);
            res.Errors.Add(formattedError);
            res.ErrorCode = code;
            return res;
        }

        public static CommandResult CreateAsComplete()
        {
            return CreateAsCompleteWithResult(null);
        }

        public static CommandResult CreateAsCompleteWithResult(object data)
        {
            return new CommandResult()
            {
                Data = data,
                IsComplete = true
            };
        }

        public void DoNotIncludeDataInLogs()
        {
            IsDataIncludedInLog = false;
        }

        private CommandResult()
        {
            Errors = new List<string>();
            // Data is marked for logging unless DoNotIncludeDataInLogs is called afterwards.
            IsDataIncludedInLog = true;
        }

        private static string FormatError(string errorMessage, ResponseErrorCode responseErrorCode)
        {
            // Convert from PascalCase to readable Sentence Case.
            // https://stackoverflow.com/a/20334271
            string codeWords = Regex.Replace(responseErrorCode.ToString(), "([A-Z])", " $1", RegexOptions.Compiled).Trim();
            // Example: BadGateway with message "x" becomes "Bad Gateway! x", because a space goes
            // before each capital and the leading one is trimmed.
            return $"{codeWords}! {errorMessage}";
        }

        public bool HasErrors
        {
            get { return this.Errors != null && this.Errors.Count > 0; }
        }

        public IList<string> Errors { get; private set; }

        public ResponseErrorCode ErrorCode { get; private set; }

        public bool IsComplete { get; private set; }

        public object Data { get; private set; }
        public bool IsDataIncludedInLog { get; private set; }
    }
}
