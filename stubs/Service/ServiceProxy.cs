// Stand-in for the way from the app to the ePass web service at its fixed addresses (the demo
// server and the customer's https address): an HTTP proxy on 127.0.0.1 that answers every host by
// the stand-in's own rules, and its own certificate authority for the https ones.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace epass.Service
{
    public class ServiceProxy : IDisposable
    {
        readonly ServiceStandIn service;
        readonly TcpListener listener;

        /// <summary>The authority that signs the certificate of each host asked through CONNECT.</summary>
        public X509Certificate2 Authority { get; }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Listens on 127.0.0.1 at the port, or at a free one when it is 0.</summary>
        public ServiceProxy(ServiceStandIn service, int port)
        {
            this.service = service;
            using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                CertificateRequest request = new CertificateRequest("CN=ePass web service stand-in", key, HashAlgorithmName.SHA256);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
                Authority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        public void Dispose()
        {
            listener.Stop();
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// Answers one request: in absolute form, or, after a CONNECT, in origin form over TLS
        /// with a certificate for the host asked.
        /// </summary>
        async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    (string method, string target, string form) = await Read(stream);
                    if (method == "CONNECT")
                    {
                        string host = target.Substring(0, target.LastIndexOf(':'));
                        await Write(stream, "HTTP/1.1 200 Connection Established\r\n\r\n");
                        SslStream tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(CertificateFor(host));
                        stream = tls;
                        (method, target, form) = await Read(stream);
                        target = "https://" + host + target;
                    }
                    string reply = service.Reply(method, new Uri(target), form, out int status);
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    await Write(stream, "HTTP/1.1 " + status + " " + (HttpStatusCode)status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    await stream.WriteAsync(body);
                    await stream.FlushAsync();
                }
                catch (Exception e)
                {
                    Console.WriteLine("proxy: " + e.Message);
                }
            }
        }

        /// <summary>The request line's method and target, and the body (a form, in ASCII).</summary>
        static async Task<(string Method, string Target, string Form)> Read(Stream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII, false, 128, true);
            string[] requestLine = (await reader.ReadLineAsync()).Split(' ');
            int length = 0;
            string header;
            while (!string.IsNullOrEmpty(header = await reader.ReadLineAsync()))
            {
                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(header.Substring("Content-Length:".Length).Trim());
                }
            }
            char[] form = new char[length];
            if (length > 0)
            {
                await reader.ReadBlockAsync(form, 0, length);
            }
            return (requestLine[0], requestLine[1], new string(form));
        }

        static async Task Write(Stream stream, string text)
        {
            await stream.WriteAsync(Encoding.ASCII.GetBytes(text));
            await stream.FlushAsync();
        }

        /// <summary>A certificate for the host (a name or an address), signed by the authority.</summary>
        X509Certificate2 CertificateFor(string host)
        {
            using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                CertificateRequest request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                if (IPAddress.TryParse(host.Trim('[', ']'), out IPAddress address))
                {
                    names.AddIpAddress(address);
                }
                else
                {
                    names.AddDnsName(host);
                }
                request.CertificateExtensions.Add(names.Build());
                using (X509Certificate2 signed = request.Create(Authority, Authority.NotBefore, Authority.NotAfter, RandomNumberGenerator.GetBytes(16)))
                {
                    return signed.CopyWithPrivateKey(key);
                }
            }
        }
    }
}
