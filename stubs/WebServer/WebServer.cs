// Stand-in for the outside web servers the agent reaches over https: the product store's bucket
// (its listing and products.json), the installer downloads and the telemetry endpoint.
// Serves <root>/<host>/<path> on 127.0.0.1 with a self-signed certificate for the given host
// names, lists a host folder at "/" as a storage bucket listing, answers 202 Accepted on the
// collector hosts, and records every request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Mono.Security.X509;
using Mono.Security.X509.Extensions;
using MonoCertificate = Mono.Security.X509.X509Certificate;

namespace Pridanor.Stubs
{
    public class WebServer : IDisposable
    {
        public class Request
        {
            public string Method { get; set; }
            public Uri Uri { get; set; }
            public string Body { get; set; }
        }

        private const string PfxPassword = "stand-in";
        private readonly string root;
        private readonly HashSet<string> collectorHosts;
        private readonly TcpListener listener;

        public X509Certificate2 Certificate { get; private set; }

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        /// <summary>
        /// The certificate names the hosts and the collector hosts; the host names must be mapped
        /// to 127.0.0.1 and the certificate trusted (TrustMachineWide) for clients to connect.
        /// </summary>
        public WebServer(string root, IEnumerable<string> hosts, IEnumerable<string> collectorHosts, int port = 443)
        {
            this.root = Path.GetFullPath(root);
            this.collectorHosts = new HashSet<string>(collectorHosts, StringComparer.OrdinalIgnoreCase);
            Certificate = CreateCertificate(hosts.Concat(collectorHosts));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// mono WebServer.exe root [collectorHost ...]: serves the host folders of root on port 443
        /// and trusts its certificate in Mono's machine store until Enter is pressed.
        /// </summary>
        static void Main(string[] args)
        {
            var hosts = Directory.GetDirectories(args[0]).Select(Path.GetFileName);
            using (var server = new WebServer(args[0], hosts, args.Skip(1)))
            {
                TrustMachineWide(server.Certificate);
                Console.WriteLine("serving " + args[0] + " on 127.0.0.1:443, Enter to stop");
                Console.ReadLine();
                Untrust(server.Certificate);
            }
        }

        public static X509Certificate2 CreateCertificate(IEnumerable<string> hostNames)
        {
            var key = new RSACryptoServiceProvider(2048);
            var builder = new X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(),
                IssuerName = "CN=Pridanor web stand-in",
                SubjectName = "CN=Pridanor web stand-in",
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddDays(7),
                SubjectPublicKey = key,
                Hash = "SHA256"
            };
            builder.Extensions.Add(new SubjectAltNameExtension(null, hostNames.ToArray(), null, null));
            var pfx = new PKCS12 { Password = PfxPassword };
            pfx.AddCertificate(new MonoCertificate(builder.Sign(key)));
            pfx.AddPkcs8ShroudedKeyBag(key);
            return new X509Certificate2(pfx.GetBytes(), PfxPassword);
        }

        /// <summary>
        /// Adds the certificate to Mono's machine-wide trusted roots in both store formats, as
        /// cert-sync does, so every Mono process of this machine trusts it.
        /// </summary>
        public static void TrustMachineWide(X509Certificate2 certificate)
        {
            X509StoreManager.LocalMachine.TrustedRoot.Import(new MonoCertificate(certificate.RawData));
            X509StoreManager.NewLocalMachine.TrustedRoot.Import(new MonoCertificate(certificate.RawData));
        }

        public static void Untrust(X509Certificate2 certificate)
        {
            X509StoreManager.LocalMachine.TrustedRoot.Remove(new MonoCertificate(certificate.RawData));
            X509StoreManager.NewLocalMachine.TrustedRoot.Remove(new MonoCertificate(certificate.RawData));
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = new SslStream(client.GetStream()))
            {
                try
                {
                    stream.AuthenticateAsServer(Certificate, false, SslProtocols.Tls12, false);
                    var head = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var headers = head.Skip(1).Where(h => h.Contains(':')).ToDictionary(h => h.Substring(0, h.IndexOf(':')).Trim(), h => h.Substring(h.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
                    // A request without a Host header throws KeyNotFoundException here, and the
                    // connection closes with no reply, whereas an HTTP/1.1 server answers 400 Bad
                    // Request.
                    var request = new Request { Method = head[0].Split(' ')[0], Uri = new Uri("https://" + headers["Host"] + head[0].Split(' ')[1]) };
                    string length;
                    // Only a body announced by Content-Length is read; a chunked body is left
                    // unread, unlike an HTTP/1.1 server, which accepts chunked transfer encoding.
                    if (headers.TryGetValue("Content-Length", out length))
                    {
                        var body = new byte[int.Parse(length)];
                        for (int read = 0; read < body.Length;)
                            read += stream.Read(body, read, body.Length - read);
                        request.Body = Encoding.UTF8.GetString(body);
                    }
                    Requests.Enqueue(request);
                    Answer(stream, request.Uri);
                }
                catch (Exception)
                {
                    // a client that went away
                }
            }
        }

        private void Answer(Stream stream, Uri uri)
        {
            var folder = Path.Combine(root, uri.Host);
            var path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')));
            if (collectorHosts.Contains(uri.Host))
                Write(stream, "202 Accepted", new byte[0]);
            else if (!Directory.Exists(folder) || !path.StartsWith(folder))
                Write(stream, "404 Not Found", new byte[0]);
            else if (uri.AbsolutePath == "/")
                Write(stream, "200 OK", Listing(folder));
            else if (File.Exists(path))
                Write(stream, "200 OK", File.ReadAllBytes(path));
            else
                Write(stream, "404 Not Found", new byte[0]);
        }

        /// <summary>
        /// The files under the folder as a storage bucket listing: Key, LastModified and Size.
        /// </summary>
        private static byte[] Listing(string folder)
        {
            // Unlike S3, which returns at most 1000 keys per response with IsTruncated and honors
            // prefix and other query parameters, this listing holds every file under the folder,
            // and Answer ignores the query string when it picks it.
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListBucketResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\">");
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                var key = file.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                // Each Contents entry carries only Key, LastModified and Size, while S3 also sends
                // ETag and StorageClass for every object.
                xml.AppendFormat("<Contents><Key>{0}</Key><LastModified>{1:yyyy-MM-ddTHH:mm:ss.fffZ}</LastModified><Size>{2}</Size></Contents>",
                    SecurityElement.Escape(key), File.GetLastWriteTimeUtc(file), new FileInfo(file).Length);
            }
            return Encoding.UTF8.GetBytes(xml.Append("</ListBucketResult>").ToString());
        }

        private static void Write(Stream stream, string status, byte[] body)
        {
            // Every response ends the connection with Connection: close, and Serve disposes the
            // client after one request, whereas HTTP/1.1 servers keep the connection open for
            // further requests.
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nDate: {DateTime.UtcNow:R}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                head.Append((char)b);
            }
            return head.ToString();
        }
    }
}
