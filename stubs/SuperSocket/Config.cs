// Stand-in for SuperSocket.SocketBase.Config (SuperSocket, not served here): the settings the agent gives its servers.
namespace SuperSocket.SocketBase.Config
{
    public class RootConfig
    {
    }

    public class ServerConfig
    {
        public string Name { get; set; }

        /// <summary>"Any" or an IP address.</summary>
        public string Ip { get; set; }

        public int Port { get; set; }

        public SocketMode Mode { get; set; }

        /// <summary>The TLS protocol names (System.Security.Authentication.SslProtocols), e.g. "Tls12".</summary>
        public string Security { get; set; }

        public CertificateConfig Certificate { get; set; }
    }

    public class CertificateConfig
    {
        public string FilePath { get; set; }

        public string Password { get; set; }
    }
}
