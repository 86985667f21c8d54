// Stands in for the game's asset server (its CDN, not rebuilt here): the client fetches each bundle of /asset/list at
// https://DomainAsset/AssetSubPath/PLATFORM/NAME.HASH.CRC.unity3d. The stand-in server also listens with TLS, on a
// certificate it makes for 127.0.0.1 when it starts, and passes what comes in on to its own HTTP listener; a bundle is
// answered when the address names an entry of the data file's `assets` (its platform, name, hash and crc), with the
// entry's `capacity` in bytes, and 404 otherwise. It stands in for the config CDN too: an address ending .ini answers the
// data file's `app_config` as the file's `KEY = VALUE;` lines (sdkpellarel.GetText).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		TcpListener tls;

		/// <summary>The port of the TLS listener (https), beside the HTTP one.</summary>
		public int TlsPort { get; private set; }

		void StartTls(int port)
		{
			tls = new TcpListener(IPAddress.Loopback, port);
			tls.Start();
			TlsPort = ((IPEndPoint)tls.LocalEndpoint).Port;
			var certificate = SelfSigned();
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient client;
					try
					{
						client = await tls.AcceptTcpClientAsync();
					}
					catch (Exception)
					{
						return;
					}
					_ = Relay(client, certificate);
				}
			});
		}

		/// <summary>One TLS connection, decrypted and passed on to the HTTP listener, its answers passed back.</summary>
		async Task Relay(TcpClient client, X509Certificate2 certificate)
		{
			using (client)
			using (var secure = new SslStream(client.GetStream()))
			using (var plain = new TcpClient())
			{
				try
				{
					await secure.AuthenticateAsServerAsync(certificate);
					await plain.ConnectAsync(IPAddress.Loopback, Port);
					var stream = plain.GetStream();
					await Task.WhenAny(secure.CopyToAsync(stream), stream.CopyToAsync(secure));
				}
				catch (Exception e) when (e is IOException || e is AuthenticationException || e is SocketException || e is ObjectDisposedException)
				{
				}
			}
		}

		static X509Certificate2 SelfSigned()
		{
			using (var key = RSA.Create(2048))
			{
				var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				var names = new SubjectAlternativeNameBuilder();
				names.AddIpAddress(IPAddress.Loopback);
				names.AddDnsName("localhost");
				request.CertificateExtensions.Add(names.Build());
				using (var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
				{
					return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
				}
			}
		}

		/// <summary>The bytes of the bundle the address names, or null when no entry of `assets` has its platform, name, hash and crc.</summary>
		byte[] Bundle(string path)
		{
			var asset = ((JArray)first["assets"]).FirstOrDefault(a => path.EndsWith("/" + a["platform"] + "/" + a["bundle_name"] + "." + a["hash"] + "." + a["crc"] + ".unity3d"));
			return asset == null ? null : new byte[(int)asset["capacity"]];
		}

		/// <summary>The config file: a `KEY = VALUE;` line per entry of `app_config`.</summary>
		byte[] AppConfig()
		{
			return System.Text.Encoding.UTF8.GetBytes(string.Concat(((JObject)first["app_config"]).Properties().Select(p => p.Name + " = " + p.Value + ";\n")));
		}
	}
}
