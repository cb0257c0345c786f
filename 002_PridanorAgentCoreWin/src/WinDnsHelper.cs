/*
 * Makes a host name resolve to a given IP address on Windows by checking system DNS resolution and
 * the system hosts file, and appending a hosts entry when neither matches. EnsureDns validates its
 * inputs, lowercases the host and keeps it in the host field, then asks the resolver first and
 * reads the hosts file only if that misses. Only when both checks miss does it append the entry
 * and, if asked, run ipconfig /flushdns.
 */
namespace Pridanor.Agent.Core.Win
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using Pridanor.Agent.Core.Extensions;

    public class WinDnsHelper : IDnsHelper
    {
        /// <summary>
        /// Built from the system folder plus Drivers\etc\hosts.
        /// </summary>
        private static string HOSTS_FILE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"Drivers\etc\hosts");

        private string host;
        private ILogger logger;

        public WinDnsHelper(ILogger logger)
        {
            this.logger = logger;
        }

        public void EnsureDns(string host, string ip, bool flushCache = false)
        {
            host.ThrowOnNullOrWhiteSpace(() => host);
            ip.ThrowOnInvalidIpAddress(() => ip);
            // HostsFileContainsDns lowercases each field it reads before comparing, so the host
            // must be lowercase too for names in the file to match regardless of case.
            this.host = host.ToLower();

            if (!this.IsDnsEntryFound(this.host, ip) && !this.HostsFileContainsDns(this.host, ip))
            {
                this.WriteDns(this.host, ip);

                if (flushCache)
                {
                    this.FlushDnsCache();
                }
            }
        }

        private void WriteDns(string host, string ip)
        {
            string entry = $"{ip} {host}";

            bool isFileEmpty = File.ReadAllText(HOSTS_FILE_PATH).EndsWith(Environment.NewLine);

            // Open or create the file and append to it
            using (StreamWriter sw = File.AppendText(HOSTS_FILE_PATH))
            {
                if (!isFileEmpty)
                {
                    sw.WriteLine();
                }

                sw.WriteLine(entry);
            }
        }

        private bool IsDnsEntryFound(string host, string ip)
        {
            IPHostEntry hostEntry;

            try
            {
                // A SocketException from a failed lookup counts as not found, while other
                // exceptions reach the caller of EnsureDns.
                hostEntry = System.Net.Dns.GetHostEntry(host);
            }
            catch (SocketException)
            {
                hostEntry = null;
            }

            // Matches by exact string equality of each resolved address with ip.
            bool isDnsFound = hostEntry != null && hostEntry.AddressList != null && hostEntry.AddressList.Any(x => x.ToString() == ip);

            this.LogDnsFound(host, ip, isDnsFound);
            return isDnsFound;
        }

        /// <summary>
        /// Searches host file for existence of dns entry.
        /// </summary>
        private bool HostsFileContainsDns(string host, string ip)
        {
            string line = null;

            try
            {
                using (StreamReader sr = File.OpenText(HOSTS_FILE_PATH))
                {
                    while (!sr.EndOfStream)
                    {
                        line = sr.ReadLine();
                        var fields = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                        if (fields.Length > 1 && fields[0] == ip && fields.Skip(1).Any(x => x.ToLower() == host))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A read failure is logged and treated as not found, so EnsureDns goes on to write
                // the entry.
                this.logger.WriteError("Failure to read from hosts file", e);
            }

            return false;
        }

        private void FlushDnsCache()
        {
            this.logger.WriteInfo("Performing ipconfig /flushdns...");

            ProcessStartInfo processInfo = new ProcessStartInfo
            {
                FileName = "ipconfig",
                Arguments = "/flushdns",
            };

            // The process is not awaited, so the flush may finish after EnsureDns returns.
            Process.Start(processInfo);
        }

        private void LogDnsFound(string host, string ip, bool isDnsFound)
        {
            string findStatus = isDnsFound ? "found." : "not found.";
            string message = $"DNS {findStatus}{Environment.NewLine}host: {host}{Environment.NewLine}ip: {ip}";

            if (isDnsFound)
            {
                this.logger.WriteInfo(message);
            }
            else
            {
                this.logger.WriteWarning(message);
            }
        }
    }
}
