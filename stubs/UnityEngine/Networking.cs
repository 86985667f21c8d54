// Stands in for the Unity engine's networking: WWW, WWWForm, Networking.UnityWebRequest and the escape helpers,
// doing real HTTP and HTTPS through System.Net.Http. A request is done (isDone, and a yielded WWW or Send() resumes) when the
// answer has arrived; responseHeaders hold the answer's headers and "STATUS" (e.g. "HTTP/1.1 200 OK").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal sealed class HttpAnswer
	{
		public int status;
		public string statusLine;
		public byte[] body = new byte[0];
		public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public string error;
	}

	internal static class Http
	{
		// A device set up to play against this machine's stand-in server trusts its certificate, as one with it installed does.
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true,
			ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None || request.RequestUri.IsLoopback });

		internal static async Task<HttpAnswer> Send(string method, string url, byte[] body, IDictionary<string, string> headers)
		{
			var answer = new HttpAnswer();
			try
			{
				// Before sending, a host name found in Engine.Hosts is replaced by its mapped
				// address, keeping the scheme, path and query. Unity's networking sends to the
				// host as written.
				if (Uri.TryCreate(url, UriKind.Absolute, out Uri named) && Engine.Hosts.TryGetValue(named.Host, out string address)) url = named.Scheme + "://" + address + named.PathAndQuery;
				using var request = new HttpRequestMessage(new HttpMethod(method), url);
				if (body != null) request.Content = new ByteArrayContent(body);
				if (headers != null)
					foreach (var h in headers)
						if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
						{
							request.Content ??= new ByteArrayContent(new byte[0]);
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
				using HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false);
				answer.status = (int)response.StatusCode;
				answer.statusLine = "HTTP/" + response.Version.ToString(2) + " " + answer.status + " " + response.ReasonPhrase;
				answer.headers["STATUS"] = answer.statusLine;
				foreach (var h in response.Headers.Concat(response.Content.Headers)) answer.headers[h.Key] = string.Join(", ", h.Value);
				answer.body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (answer.status >= 400) answer.error = answer.status + " " + response.ReasonPhrase;
			}
			catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException || e is UriFormatException)
			{
				answer.error = e.InnerException?.Message ?? e.Message;
			}
			return answer;
		}

		internal static string EscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			var sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s))
			{
				char c = (char)b;
				if (c == ' ') sb.Append('+');
				else if (b < 128 && (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == '*')) sb.Append(c);
				else sb.Append('%').Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		internal static string UnEscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			var bytes = new List<byte>();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '+') bytes.Add((byte)' ');
				else if (s[i] == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2])) { bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
				else bytes.AddRange(e.GetBytes(s[i].ToString()));
			}
			return e.GetString(bytes.ToArray());
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Task<HttpAnswer> task;
		readonly bool bundle;
		Texture2D textureValue;
		AssetBundle bundleValue;

		public WWW(string url) : this(url, null, null, false) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers, false) { }
		public WWW(string url, byte[] postData) : this(url, postData, null, false) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, false) { }
		WWW(string url, byte[] postData, Dictionary<string, string> headers, bool bundle)
		{
			this.url = url;
			this.bundle = bundle;
			task = Http.Send(postData == null ? "GET" : "POST", url, postData, headers);
		}

		/// <summary>
		/// The version, hash and crc arguments are ignored and nothing is cached, so each call
		/// downloads again. Unity keeps a versioned cache and can load from it without a download.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, null, null, true); }
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url, null, null, true); }
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url, null, null, true); }
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url, null, null, true); }

		public static string EscapeURL(string s) { return Http.EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e) { return Http.EscapeURL(s, e); }
		public static string UnEscapeURL(string s) { return Http.UnEscapeURL(s, Encoding.UTF8); }
		public static string UnEscapeURL(string s, Encoding e) { return Http.UnEscapeURL(s, e); }

		public string url { get; }
		public bool isDone { get { return task.IsCompleted; } }
		public override bool keepWaiting { get { return !task.IsCompleted; } }
		/// <summary>
		/// Progress jumps straight from 0 to 1 when the answer arrives. Unity reports fractional
		/// progress while the transfer runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public float uploadProgress { get { return isDone ? 1f : 0f; } }
		public int bytesDownloaded { get { return isDone ? bytes.Length : 0; } }
		HttpAnswer Answer { get { return task.IsCompleted ? task.Result : null; } }
		public string error { get { return Answer?.error; } }
		public byte[] bytes { get { return Answer?.body ?? new byte[0]; } }
		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}
		public Dictionary<string, string> responseHeaders { get { return Answer?.headers ?? new Dictionary<string, string>(); } }
		public Texture2D texture
		{
			get
			{
				if (textureValue == null && isDone)
				{
					textureValue = new Texture2D(2, 2);
					textureValue.LoadImage(bytes);
				}
				return textureValue;
			}
		}
		public Texture2D textureNonReadable { get { return texture; } }
		public AssetBundle assetBundle
		{
			get
			{
				// This gives an empty AssetBundle that is only named after the last path segment
				// of the URL, and none of the downloaded bytes are loaded into it. Unity loads the
				// bundle's contents from the response.
				if (bundleValue == null && bundle && isDone && error == null) bundleValue = new AssetBundle { name = Path.GetFileName(new Uri(url).AbsolutePath) };
				return bundleValue;
			}
		}
		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
		public void Dispose() { }
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, byte[]>> fields = new List<KeyValuePair<string, byte[]>>();
		readonly List<(string name, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();
		readonly string boundary = "----UnityStandIn" + Guid.NewGuid().ToString("N").Substring(0, 16);

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e) { fields.Add(new KeyValuePair<string, byte[]>(fieldName, e.GetBytes(value ?? ""))); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			files.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string>
				{
					["Content-Type"] = files.Count > 0 ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
				};
			}
		}

		public byte[] data
		{
			get
			{
				var ms = new MemoryStream();
				if (files.Count == 0)
				{
					string body = string.Join("&", fields.Select(f => Http.EscapeURL(f.Key, Encoding.UTF8) + "=" + EscapeBytes(f.Value)));
					return Encoding.ASCII.GetBytes(body);
				}
				void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
				foreach (var f in fields)
				{
					Write("--" + boundary + "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\nContent-disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n");
					ms.Write(f.Value, 0, f.Value.Length);
					Write("\r\n");
				}
				foreach (var f in files)
				{
					Write("--" + boundary + "\r\nContent-Type: " + f.mimeType + "\r\nContent-disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\n\r\n");
					ms.Write(f.data, 0, f.data.Length);
					Write("\r\n");
				}
				Write("--" + boundary + "--\r\n");
				return ms.ToArray();
			}
		}

		static string EscapeBytes(byte[] bytes)
		{
			var sb = new StringBuilder();
			foreach (byte b in bytes)
			{
				char c = (char)b;
				if (c == ' ') sb.Append('+');
				else if (b < 128 && (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == '*')) sb.Append(c);
				else sb.Append('%').Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] bytes = new byte[0];
		public byte[] data { get { return bytes; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public bool isDone { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
		byte[] body;
		HttpAnswer answer;

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var r = new UnityWebRequest(uri, "POST") { body = formData.data };
			foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
			return r;
		}

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
		public bool isDone { get; private set; }
		public bool isNetworkError { get { return answer != null && answer.status == 0; } }
		public bool isHttpError { get { return answer != null && answer.status >= 400; } }
		// As in Unity 5, isError is a failure to get an answer at all; an HTTP error status is an answer.
		public bool isError { get { return isNetworkError; } }
		public string error { get { return answer?.error; } }
		public long responseCode { get { return answer?.status ?? -1; } }

		public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
		public string GetResponseHeader(string name) { string v = null; answer?.headers.TryGetValue(name, out v); return v; }
		public Dictionary<string, string> GetResponseHeaders() { return answer?.headers; }

		// Done (and the yielded operation resumes) when the answer has arrived.
		public AsyncOperation Send()
		{
			var op = new AsyncOperation { done = false };
			Http.Send(method, url, body, requestHeaders).ContinueWith(t =>
			{
				answer = t.Result;
				if (downloadHandler != null) { downloadHandler.bytes = answer.body; downloadHandler.isDone = true; }
				isDone = true;
				op.done = true;
			});
			return op;
		}
		public AsyncOperation SendWebRequest() { return Send(); }
		/// <summary>
		/// This Dispose does nothing, and the request started by Send keeps running. Unity's
		/// Dispose aborts an unfinished request and releases its native resources.
		/// </summary>
		public void Dispose() { }
	}
}
