// Stand-in for the app's web server and its payment gateway: the network side. An HTTP proxy on
// 127.0.0.1 that answers plain proxy requests and CONNECT tunnels itself, ending TLS with a
// certificate for the asked host signed by a CA it makes at start.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace WalletServer
{
    public sealed class Proxy : IDisposable
    {
        private readonly TcpListener listener;
        private readonly X509Certificate2 authority;
        private readonly ConcurrentDictionary<string, X509Certificate2> certificates = new ConcurrentDictionary<string, X509Certificate2>();

        /// <summary>The state that answers the requests.</summary>
        public Wallet Wallet { get; set; }

        /// <summary>Listens on 127.0.0.1:port and writes its CA certificate (PEM) to caFile.</summary>
        public Proxy(int port, string caFile, Wallet wallet)
        {
            Wallet = wallet;
            authority = MakeAuthority();
            File.WriteAllText(caFile, authority.ExportCertificatePem() + "\n");
            listener = new TcpListener(IPAddress.Loopback, port);
            Start();
        }

        /// <summary>Listens again after Stop, with the same CA.</summary>
        public void Start()
        {
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _ = AcceptAll();
        }

        public void Stop() => listener.Stop();

        public void Dispose() => Stop();

        private async Task AcceptAll()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Serve(client);
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string host = null;
                    var head = await ReadHead(stream);
                    if (head != null && head.StartsWith("CONNECT "))
                    {
                        host = head.Split(' ')[1].Split(':')[0];
                        await Write(stream, "HTTP/1.1 200 Connection Established\r\n\r\n");
                        var tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(CertificateFor(host));
                        stream = tls;
                        head = await ReadHead(stream);
                    }
                    while (head != null)
                    {
                        await Answer(stream, head, host);
                        head = await ReadHead(stream);
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is System.Security.Authentication.AuthenticationException)
                {
                }
            }
        }

        private async Task Answer(Stream stream, string head, string tunnelHost)
        {
            var target = head.Split('\r')[0].Split(' ')[1];
            var uri = target.StartsWith("/") ? new Uri("https://" + (tunnelHost ?? "localhost") + target) : new Uri(target);
            var (status, body) = Wallet.Handle(uri.AbsolutePath, uri.Query);
            Console.WriteLine($"{uri.Scheme}://{uri.Host}{uri.AbsolutePath} -> {status} {Shorten(body)}");
            var bytes = Encoding.UTF8.GetBytes(body);
            await Write(stream, $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Not Found")}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {bytes.Length}\r\n\r\n");
            await stream.WriteAsync(bytes);
            await stream.FlushAsync();
        }

        private static string Shorten(string body)
        {
            body = body.Replace("\n", " ");
            return body.Length > 100 ? body.Substring(0, 100) + "..." : body;
        }

        private static async Task Write(Stream stream, string text)
        {
            await stream.WriteAsync(Encoding.ASCII.GetBytes(text));
            await stream.FlushAsync();
        }

        /// <summary>Reads a request's line and headers, byte by byte so nothing of a TLS start is taken; null at the end.</summary>
        private static async Task<string> ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            var one = new byte[1];
            while (head.Length < 4 || head[head.Length - 1] != '\n' || head[head.Length - 3] != '\n')
            {
                if (await stream.ReadAsync(one) == 0)
                    return null;
                head.Append((char)one[0]);
            }
            return head.ToString();
        }

        private static X509Certificate2 MakeAuthority()
        {
            var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=ZalvaZo stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        }

        private X509Certificate2 CertificateFor(string host)
        {
            return certificates.GetOrAdd(host, name =>
            {
                var key = RSA.Create(2048);
                var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(name);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(authority, true, false));
                var serial = RandomNumberGenerator.GetBytes(16);
                serial[0] &= 0x7f;
                using var signed = request.Create(authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial);
                return signed.CopyWithPrivateKey(key);
            });
        }
    }
}
