// Stand-in for the web services the app talks to (translation site, speech service, newsletter,
// licence server): an HTTP proxy on 127.0.0.1 that answers plain proxy requests and CONNECT
// tunnels itself, terminating TLS with certificates signed by a CA it makes at start.
// Clients reach it through HTTP_PROXY/HTTPS_PROXY=http://127.0.0.1:<port>, NO_PROXY= and
// SSL_CERT_FILE=<ca file>. The answers themselves are in Sites.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.Services
{
    /// <summary>One parsed HTTP/1.1 request.</summary>
    public sealed class Request
    {
        public string Method, Target;
        public Uri Url;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = Array.Empty<byte>();
    }

    public static class StandIn
    {
        static readonly Lazy<X509Certificate2> s_ca = new Lazy<X509Certificate2>(CreateCa);
        static readonly ConcurrentDictionary<string, X509Certificate2> s_hostCerts = new ConcurrentDictionary<string, X509Certificate2>();

        /// <summary>Starts the proxy on 127.0.0.1 (port 0 = any free port), writes the CA as PEM to caFile
        /// (a temporary file when null) and serves in the background until the process ends.</summary>
        static TcpListener s_listener;

        /// <summary>Stops listening (Start serves again, with the same CA).</summary>
        public static void Stop() => s_listener?.Stop();

        public static (int port, string caFile) Start(int port = 0, string caFile = null, string subscribersFile = null)
        {
            caFile = Path.GetFullPath(caFile ?? Path.Combine(Path.GetTempPath(), "stubs-services-ca-" + Guid.NewGuid().ToString("N") + ".pem"));
            File.WriteAllText(caFile, s_ca.Value.ExportCertificatePem() + "\n");
            Sites.SubscribersFile = subscribersFile;
            var listener = s_listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => ServeAsync(client));
                }
            });
            return (((IPEndPoint)listener.LocalEndpoint).Port, caFile);
        }

        static async Task ServeAsync(TcpClient client)
        {
            try
            {
                using (client)
                using (var net = client.GetStream())
                {
                    var req = await ReadRequestAsync(net);
                    if (req == null)
                        return;
                    // A real proxy would open a TCP tunnel to the named host and pass the bytes
                    // through; this one answers the CONNECT with 200 itself, ends TLS here and
                    // serves the single request inside the tunnel.
                    if (req.Method == "CONNECT")
                    {
                        var host = req.Target.Substring(0, req.Target.LastIndexOf(':') is int i && i > 0 ? i : req.Target.Length).Trim('[', ']');
                        await WriteAsync(net, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                        using (var ssl = new SslStream(net))
                        {
                            await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificate = HostCertificate(host) });
                            var inner = await ReadRequestAsync(ssl);
                            if (inner == null)
                                return;
                            inner.Url = new Uri("https://" + req.Target + (inner.Target.StartsWith("/") ? inner.Target : "/"));
                            await AnswerAsync(ssl, inner);
                        }
                    }
                    else
                    {
                        req.Url = req.Target.StartsWith("/")
                            ? new Uri("http://" + (req.Headers.TryGetValue("Host", out var h) ? h : "localhost") + req.Target)
                            : new Uri(req.Target);
                        await AnswerAsync(net, req);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[error] " + e.GetType().Name + ": " + e.Message);
            }
        }

        static async Task AnswerAsync(Stream stream, Request req)
        {
            var (code, type, body) = Sites.Handle(req);
            var reason = code == 200 ? "OK" : code == 403 ? "Forbidden" : code == 400 ? "Bad Request" : "Not Found";
            // Unlike an HTTP/1.1 server, which keeps connections open by default, each connection
            // carries one request: the response says Connection: close, and ServeAsync disposes
            // the stream after it.
            var head = "HTTP/1.1 " + code + " " + reason + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            await WriteAsync(stream, Encoding.ASCII.GetBytes(head));
            await WriteAsync(stream, body);
        }

        static async Task WriteAsync(Stream stream, byte[] bytes)
        {
            await stream.WriteAsync(bytes, 0, bytes.Length);
            await stream.FlushAsync();
        }

        // Minimal HTTP/1.1 request reader: request line, headers, Content-Length or chunked body.
        // It reads byte by byte until the body, so nothing past the request (a TLS hello) is taken.
        static async Task<Request> ReadRequestAsync(Stream s)
        {
            var line = await ReadLineAsync(s);
            if (string.IsNullOrEmpty(line))
                return null;
            var parts = line.Split(' ');
            if (parts.Length < 2)
                return null;
            // The HTTP version in the request line is ignored.
            var req = new Request { Method = parts[0].ToUpperInvariant(), Target = parts[1] };
            while (!string.IsNullOrEmpty(line = await ReadLineAsync(s)))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                    req.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if (req.Headers.TryGetValue("Content-Length", out var len) && int.TryParse(len, out var n) && n > 0)
                req.Body = await ReadExactAsync(s, n);
            else if (req.Headers.TryGetValue("Transfer-Encoding", out var te) && te.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var body = new MemoryStream();
                int size;
                while ((size = Convert.ToInt32((await ReadLineAsync(s) ?? "0").Split(';')[0].Trim(), 16)) > 0)
                {
                    body.Write(await ReadExactAsync(s, size));
                    await ReadLineAsync(s);
                }
                while (!string.IsNullOrEmpty(await ReadLineAsync(s))) { }
                req.Body = body.ToArray();
            }
            return req;
        }

        static async Task<string> ReadLineAsync(Stream s)
        {
            var sb = new StringBuilder();
            var one = new byte[1];
            while (await s.ReadAsync(one, 0, 1) == 1)
            {
                if (one[0] == '\n')
                    return sb.ToString().TrimEnd('\r');
                sb.Append((char)one[0]);
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        static async Task<byte[]> ReadExactAsync(Stream s, int n)
        {
            var buffer = new byte[n];
            await s.ReadExactlyAsync(buffer, 0, n);
            return buffer;
        }

        // CA: basic constraints CA:TRUE, key usage KeyCertSign.
        static X509Certificate2 CreateCa()
        {
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest("CN=Stubs.Services stand-in CA, O=JustTranslate tests", key, HashAlgorithmName.SHA256);
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
            return req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        }

        // Host certificate: SAN with the host name (or IP), EKU serverAuth, signed by the CA.
        static X509Certificate2 HostCertificate(string host) => s_hostCerts.GetOrAdd(host.ToLowerInvariant(), h =>
        {
            var ca = s_ca.Value;
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest("CN=" + h, key, HashAlgorithmName.SHA256);
            var san = new SubjectAlternativeNameBuilder();
            if (IPAddress.TryParse(h, out var ip))
                san.AddIpAddress(ip);
            else
                san.AddDnsName(h);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            var serial = RandomNumberGenerator.GetBytes(16);
            serial[0] &= 0x7f;
            using (var cert = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial))
                return cert.CopyWithPrivateKey(key);
        });
    }

    public static class Program
    {
        /// <summary>Stubs.Services [--port N] [--ca FILE] [--subscribers FILE]</summary>
        public static int Main(string[] args)
        {
            int port = 0;
            string ca = null, subscribers = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--ca" && i + 1 < args.Length) ca = args[++i];
                else if (args[i] == "--subscribers" && i + 1 < args.Length) subscribers = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Stubs.Services [--port N] [--ca FILE] [--subscribers FILE]");
                    return 2;
                }
            }
            var (p, file) = StandIn.Start(port, ca, subscribers);
            Console.WriteLine("listening 127.0.0.1:" + p + " ca=" + file);
            Console.Out.Flush();
            // Serves until killed, or until standard input closes (unless it is /dev/null, as for
            // a background job of a script, where it would close at once).
            string stdin = null;
            try { stdin = File.ResolveLinkTarget("/proc/self/fd/0", false)?.FullName; } catch (Exception) { }
            if (stdin == "/dev/null")
                Thread.Sleep(Timeout.Infinite);
            while (Console.In.ReadLine() != null) { }
            return 0;
        }
    }
}
