/*
 * One process-matching filter entry built from JSON. nameTerm is required and non-blank, while the
 * executable path and command line terms may be null. Both constructors are private, so instances
 * come from Json.NET through the JsonConstructor-marked one. ValidJsonInstructions is the text
 * describing the expected array shape.
 */
using Pridanor.Agent.Core.Extensions;

namespace Pridanor.Agent.Core.Models
{
    public class ProcessFilterItem
    {
        public string nameTerm { get; private set; }
        public string executablePathTerm { get; private set; }
        public string commandLineTerm { get; private set; }

        private ProcessFilterItem() 
        {
        }

        [Newtonsoft.Json.JsonConstructor]
        private ProcessFilterItem(string nameTerm, string executablePathTerm, string commandLineTerm)
        {
            nameTerm.ThrowOnNullOrWhiteSpace(() => nameTerm);
            this.nameTerm = nameTerm;
            this.executablePathTerm = executablePathTerm;
            this.commandLineTerm = commandLineTerm;
        }

        public static string ValidJsonInstructions = @"filter json must be a non-empty array of objects with a required and non-empty 
property of 'nameTerm' and optional properties 'executablePathTerm' and 'commandLineTerm', ie. 
    [
        {
            'nameTerm':'process 1 search value'
        }, 
        {
            'nameTerm':'process 2 search value', 
            'executablePathTerm':'path search value', 
            'commandLineTerm':'command args search value'
        }
    ]";

    }
}
