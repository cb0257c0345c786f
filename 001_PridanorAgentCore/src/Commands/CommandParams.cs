/*
 * Wraps a command's name-to-value dictionary and gives typed reads and count checks. Each failed
 * check throws a command-parameter exception, which is how commands reject bad input in
 * OnInitialized.
 */
using Pridanor.Agent.Core.Exceptions;
using System;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Commands
{
    public class CommandParams
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        private CommandParams()
        {

        }

        /// <summary>
        /// A null dictionary leaves the empty one in place; otherwise the passed dictionary itself
        /// is kept, not copied.
        /// </summary>
        public static CommandParams Create(Dictionary<string, object> parameters)
        {
            CommandParams p = new CommandParams();
            if (parameters != null)
            {
                p.parameters = parameters;
            }
            return p;
        }

        public bool ContainsKeyForType<T>(string key)
        {
            // Keys that are null, empty or whitespace count as absent.
            if (key.IsNullOrWhiteSpace())
            {
                return false;
            }

            if (!parameters.ContainsKey(key))
            {
                return false;
            }

            // The runtime type must equal T exactly, so an int does not match a request for long,
            // nor a derived type a request for its base.
            if (parameters[key].GetType() != typeof(T))
            {
                return false;
            }

            return true;
        }

        public T GetValue<T>(string parameterName)
        {
            if (!ContainsKeyForType<T>(parameterName))
            {
                throw new MissingCommandParameterException(parameterName);
            }
            return (T)parameters[parameterName];
        }

        /// <summary>
        /// Example: with {"n": 5}, GetValue&lt;string&gt;("n", "x") throws a type mismatch, while
        /// GetValue&lt;string&gt;("m", "x") returns "x".
        /// </summary>
        public T GetValue<T>(string parameterName, T defaultValue)
        {
            if (ContainsKeyForType<T>(parameterName))
            {
                return (T)parameters[parameterName];
            }
            else if (ContainsKey(parameterName))
            {
                throw new CommandParametersTypeMismatchException(parameterName, typeof(T));
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// An enum parameter given by its name or its number.
        /// </summary>
        public T GetEnumValue<T>(string parameterName, T defaultValue) where T : struct
        {
            if (!ContainsKey(parameterName))
            {
                return defaultValue;
            }

            T value;
            // Matching is case-insensitive, and IsDefined rejects numbers with no named member, so
            // "3" passes only if T defines a member with value 3.
            if (!Enum.TryParse(Convert.ToString(parameters[parameterName]), true, out value) || !Enum.IsDefined(typeof(T), value))
            {
                throw new CommandParametersTypeMismatchException(parameterName, typeof(T));
            }
            return value;
        }

        public void ValidateExpectedCount(int expectedCount)
        {
            // Only an excess is rejected; fewer parameters than expectedCount pass, so
            // ValidateExpectedCount(0) means no parameters at all.
            if (parameters.Keys.Count > expectedCount)
            {
                throw new InvalidCommandParameterCountException(expectedCount, parameters.Keys.Count);
            }
        }

        public void ValidateSingleNonEmptyParameter(string parameterName)
        {
            ValidateExpectedCount(1);
            // Throws if the parameter is absent or not a string, and then rejects a blank string.
            string value = GetValue<string>(parameterName);
            if (value.IsNullOrWhiteSpace())
            {
                throw new EmptyCommandParameterException(parameterName);
            }
        }

        public void ValidateMaxCount(int maxCount)
        {
            if (parameters.Keys.Count > maxCount)
            {
                throw new InvalidCommandParameterCountException(maxCount);
            }
        }

        public void ValidateSingleOptionalParameters<T>(string optionalParam)
        {
            ValidateMaxCount(1);

            // Passes with no parameters, or with exactly one that is optionalParam of type T; a
            // single parameter under any other name or type throws.
            if (!ContainsKeyForType<T>(optionalParam) && Count() > 0)
            {
                throw new CommandParameterException($"The parameter '{optionalParam}' is the only, optional parameter.");
            }
        }

        public int Count()
        {
            return this.parameters.Count;
        }

        private bool ContainsKey(string key)
        {
            if (key.IsNullOrWhiteSpace())
            {
                return false;
            }
            return parameters.ContainsKey(key);
        }
    }
}
