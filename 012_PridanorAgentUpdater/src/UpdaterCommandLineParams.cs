/*
 * Holds the updater's options (download url, local MSI path, skip-copy flag) and converts them
 * between an argument array and a command-line string. Parsing succeeds only when /file has a
 * non-blank value; /url is optional and /skipCopy is a bare switch. ToCommandLineArgs rebuilds a
 * string that the parser accepts again, which is how the relaunched copy receives the same
 * options. The constructor is private, so instances come only from the factory methods or from
 * parsing.
 */
using Pridanor.Agent.Core.Extensions;
using System;
using System.Linq;

namespace Pridanor.Agent.Updater
{
    public class UpdaterCommandLineParams
    {
        public const string SWITCH_URL = "/url";
        public const string SWITCH_FILE = "/file";
        public const string SWITCH_SKIP_COPY = "/skipCopy";

        public string Url { get; private set;}
        public string MsiPath { get; private set;}
        public bool IsDownloadRequired {
            // Fixed at false whatever was parsed.
            get { return false; }
        }
        public bool IsCopySkipped { get; private set; }

        private UpdaterCommandLineParams()
        { }

        /// <summary>
        /// Leaves MsiPath null, so ToCommandLineArgs on such an instance emits /file "" and the
        /// parser would reject that as missing.
        /// </summary>
        public static UpdaterCommandLineParams CreateFromHost(string url, bool isCopySkipped = false)
        {
            url.ThrowOnNullOrWhiteSpace(() => url);

            var updaterParams = new UpdaterCommandLineParams() { Url = url, IsCopySkipped = isCopySkipped };
            return updaterParams;
        }

        public static UpdaterCommandLineParams CreateFromMsiPath(string msiPath, string url, bool isCopySkipped = false)
        {
            msiPath.ThrowOnNullOrWhiteSpace(() => msiPath);

            var updaterParams = new UpdaterCommandLineParams() { MsiPath = msiPath, Url = url, IsCopySkipped = isCopySkipped };
            return updaterParams;
        }

        public string ToCommandLineArgs()
        {
            // Without a url the switch is left out, so "/file" is not read as its value.
            var result = Url.IsNullOrWhiteSpace() ? "" : "/url " + Url + " ";
            result += "/file \""+MsiPath+"\"";

            if (IsCopySkipped)
            {
                result += " /skipCopy";
            }

            return result;
        }

        public static bool TryParseCommandLine(string[] args, out UpdaterCommandLineParams updaterParams)
        {
            updaterParams = null;

            string url;
            string file;

            // Switches match exactly and with case, so "/SKIPCOPY" or "/File" is not recognised.
            var skipCopy = IsSwitchPresent(args, SWITCH_SKIP_COPY);
            // The result is ignored: a missing or blank /url simply leaves url null, which is
            // passed on as is.
            TryGetSwitchedParameter(args, SWITCH_URL, out url);
            if (TryGetSwitchedParameter(args, SWITCH_FILE, out file))
            {
                updaterParams = UpdaterCommandLineParams.CreateFromMsiPath(file, url, skipCopy);
                return true;
            }

            // A blank instance instead of null, so the caller can still call GetUsage.
            updaterParams = new UpdaterCommandLineParams();
            return false; //unknown invocation
        }

        public string GetUsage()
        {
            var usage = Environment.NewLine +
                        "Usage: Updater [/url [absolute url of .msi to download]] | [/file [absolute local path to .msi]]" +
                        Environment.NewLine + Environment.NewLine +
                        "Updater updates the LordaTor Agent product from a url" +
                        Environment.NewLine +
                        "that is known to have the latest msi or from a local file" +
                        Environment.NewLine + Environment.NewLine +
                        "Examples:" + Environment.NewLine +
                        @"Updater /url http://downloads.example/agent/win/lordator-agent-5.5.5.msi" +
                        Environment.NewLine +
                        @"Updater /file C:\Temp\lordator-agent.msi";
            return usage;
        }

        /// <summary>
        /// Returns the trimmed argument that follows the first occurrence of the switch. For
        /// example, ["/file", "C:\a.msi", "/skipCopy"] finds index 0 and yields "C:\a.msi". It
        /// fails if the switch is absent, if the following argument is blank (["/file", "  "] trims
        /// to "" and returns false), or if the array ends with the switch.
        /// </summary>
        static bool TryGetSwitchedParameter(string[] args, string switchKey, out string value)
        {
            value = null;

            if (args.Contains(switchKey))
            {
                // Tests only the final element, so ["/file", "x", "/file"] fails even though the
                // first occurrence has a value.
                bool isLastArgument = args[args.Length - 1] == switchKey;
                if (!isLastArgument)
                {
                    int switchKeyIndex = 0;
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (args[i] == switchKey)
                        {
                            switchKeyIndex = i;
                            break;
                        }
                    }
                    value = args[switchKeyIndex + 1];
                    value = value.Trim();
                    if (value != "")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool IsSwitchPresent(string[] args, string switchKey)
        {
            if (args == null || args.Length == 0)
            {
                return false;
            }
            return args.Contains(switchKey);
        }
    }
}
