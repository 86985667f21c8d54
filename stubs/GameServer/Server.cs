// Stands in for the game's server (the client's API host; not rebuilt here): an HttpListener on
// 127.0.0.1 that answers the client's API paths in the JSON shapes its model classes read. It
// starts from server-data.json beside it (the player, guild, worlds, stages with waves, chests,
// presents, gacha lists ...) and keeps the changes that requests make in memory.
// Command line: GameServer [port] [data file] [TLS port]; the port defaults to 18080, the TLS port (AssetRoutes.cs) to a free one.
// Tests start it in-process with Server.Start(port) and end it with Stop().
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// One API call: the path without the version prefix and query, and the parameters of the
	/// query and the form together.
	/// </summary>
	public class Request
	{
		public string Path;
		public NameValueCollection Params = new NameValueCollection();

		public string this[string key]
		{
			get { return Params[key]; }
		}

		public int Int(string key, int fallback = 0)
		{
			int value;
			return int.TryParse(Params[key], out value) ? value : fallback;
		}

		/// <summary>
		/// A list sent as csv ("1,2"), as a JSON array ("[1,2]") or as listed keys (ids[0]=1&amp;ids[1]=2).
		/// </summary>
		public int[] Ints(string key)
		{
			var list = new List<int>();
			var text = Params[key] ?? string.Empty;
			for (int i = 0; Params[key + "[" + i + "]"] != null; i++)
			{
				text += "," + Params[key + "[" + i + "]"];
			}
			foreach (var part in text.Trim('[', ']').Split(','))
			{
				int value;
				if (int.TryParse(part.Trim(' ', '[', ']'), out value))
				{
					list.Add(value);
				}
			}
			return list.ToArray();
		}
	}

	/// <summary>
	/// A refusal: answered with 200, meta.errcode/meta.message, which the client reads as an
	/// error, and the error whose message its error dialog shows.
	/// </summary>
	public class Refusal : Exception
	{
		public int Code;

		public Refusal(int code, string message) : base(message)
		{
			Code = code;
		}
	}

	public partial class Server : IDisposable
	{
		public const int DefaultPort = 18080;
		const string DataFileName = "server-data.json";
		static readonly Regex VersionPrefix = new Regex(@"^/v\d+_\d+_\d+");

		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, Func<Request, JToken>> routes = new Dictionary<string, Func<Request, JToken>>();
		readonly object gate = new object();
		JObject data;
		string dataFile;
		/// <summary>The stored state of each machine's player (by its sign-in id), and of each session; the data file's player is the first's.</summary>
		readonly Dictionary<string, JObject> machines = new Dictionary<string, JObject>();
		readonly Dictionary<string, JObject> bySession = new Dictionary<string, JObject>();
		JObject first;

		public int Port { get; private set; }

		/// <summary>
		/// Starts a server on 127.0.0.1:port with the data file (by default server-data.json beside
		/// this assembly) and returns it; Stop ends it.
		/// </summary>
		public static Server Start(int port = DefaultPort, string dataFile = null, int tlsPort = 0)
		{
			var server = new Server();
			server.Port = port;
			server.dataFile = dataFile ?? Path.Combine(AppContext.BaseDirectory, DataFileName);
			server.data = server.first = Load(server.dataFile);
			server.AddRoutes();
			server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.listener.Start();
			server.StartTls(tlsPort);
			Task.Run(server.Serve);
			return server;
		}

		public void Stop()
		{
			if (listener.IsListening)
			{
				listener.Stop();
				listener.Close();
				tls.Stop();
			}
		}

		public void Dispose()
		{
			Stop();
		}

		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
			var server = Start(port, args.Length > 1 ? args[1] : null, args.Length > 2 ? int.Parse(args[2]) : 0);
			Console.WriteLine("Stand-in game server on http://127.0.0.1:" + port + "/ and https://127.0.0.1:" + server.TlsPort + "/ (Ctrl+C to stop)");
			var done = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
			done.WaitOne();
			server.Stop();
			return 0;
		}

		static JObject Load(string file)
		{
			using (var reader = new JsonTextReader(new StreamReader(file)) { DateParseHandling = DateParseHandling.None })
			{
				return JObject.Load(reader);
			}
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					// A fault in a handler answers 500, so the client is not left waiting.
					Console.Error.WriteLine("GameServer: " + e);
					context.Response.StatusCode = 500;
					context.Response.Close();
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			var request = Read(context.Request);
			int status = 200;
			JToken body;
			Func<Request, JToken> handler;
			byte[] bundle = request.Path.EndsWith(".unity3d") ? Bundle(request.Path) : request.Path.EndsWith(".ini") ? AppConfig() : null;
			if (bundle != null)
			{
				context.Response.ContentLength64 = bundle.Length;
				context.Response.OutputStream.Write(bundle, 0, bundle.Length);
				context.Response.Close();
				return;
			}
			if (!routes.TryGetValue(request.Path, out handler) && !routes.TryGetValue(Prefix(request.Path), out handler))
			{
				Console.WriteLine("GameServer: 404 " + context.Request.HttpMethod + " " + request.Path);
				status = 404;
				body = new JObject();
			}
			else
			{
				try
				{
					lock (gate)
					{
						data = DataOf(context.Request.Headers["Authorization"]);
						body = handler(request) ?? new JObject();
						Progress(body, context.Request.Headers["Progress-Ids"]);
					}
				}
				catch (Refusal refusal)
				{
					Console.WriteLine("GameServer: refused " + request.Path + ": " + refusal.Message);
					body = new JObject { ["meta"] = new JObject { ["errcode"] = refusal.Code, ["message"] = refusal.Message }, ["error"] = new JObject { ["message"] = refusal.Message } };
				}
			}
			var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// The player's unfinished tutorial steps (player.progress_ids, a new player's) go out in
		/// meta.progress_ids; those the client reports done in its Progress-Ids header are dropped.
		/// </summary>
		void Progress(JToken body, string done)
		{
			var ids = Player["progress_ids"] as JArray;
			if (ids == null || !(body is JObject))
			{
				return;
			}
			foreach (var id in (done ?? string.Empty).Split(','))
			{
				ids.Where(t => (string)t == id.Trim()).ToList().ForEach(t => t.Remove());
			}
			if (ids.Count > 0)
			{
				body["meta"] = new JObject { ["progress_ids"] = new JArray(ids.Select(t => (string)t)) };
			}
		}

		static Request Read(HttpListenerRequest http)
		{
			var request = new Request();
			request.Path = VersionPrefix.Replace(http.Url.AbsolutePath, string.Empty);
			request.Params.Add(HttpUtility.ParseQueryString(http.Url.Query));
			if (http.HasEntityBody)
			{
				using (var reader = new StreamReader(http.InputStream, Encoding.UTF8))
				{
					request.Params.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
				}
			}
			return request;
		}

		/// <summary>
		/// Paths that carry an id as their last part (/maze/world/3) are routed by what comes
		/// before it.
		/// </summary>
		static string Prefix(string path)
		{
			int slash = path.LastIndexOf('/');
			return slash > 0 ? path.Substring(0, slash + 1) : path;
		}

		void AddRoutes()
		{
			AddStartRoutes();
			AddQuestRoutes();
			AddRewardRoutes();
			AddInventoryRoutes();
			AddSocialRoutes();
			AddBoardRoutes();
			AddChatSdkRoutes();
			AddServiceRoutes();
			AddDebugRoutes();
			AddRelayRoutes();
			AddMazeRoutes();
		}

		void Route(string path, Func<Request, JToken> handler)
		{
			routes[path] = handler;
		}

		/// <summary>
		/// Answers the path with the stored section of the data file.
		/// </summary>
		void Stored(string path, string section)
		{
			routes[path] = request => data[section].DeepClone();
		}

		// ---- the stored state ----

		static readonly Regex OAuthToken = new Regex("oauth_token=\"?token-(\\w+)");

		/// <summary>The state of the player whose session signs the request (its OAuth token), else the first player's.</summary>
		JObject DataOf(string authorization)
		{
			var token = OAuthToken.Match(authorization ?? string.Empty);
			JObject kept;
			return token.Success && bySession.TryGetValue(token.Groups[1].Value, out kept) ? kept : first;
		}

		/// <summary>
		/// The state of the machine's player: the first machine to sign in plays the data file's player, each other one a
		/// player of its own, made from the data file with a uid and cid past the other users'; each sees the others among the other users.
		/// </summary>
		JObject Machine(string id)
		{
			JObject kept = null;
			if (id == null || machines.TryGetValue(id, out kept)) return kept ?? first;
			if (machines.Count == 0) return machines[id] = first;
			kept = Load(dataFile);
			var status = (JObject)kept["player"]["status"];
			status["uid"] = (int)status["uid"] + 1000 * machines.Count;
			status["cid"] = (int)status["cid"] + 1000 * machines.Count;
			status["nickname"] = (string)status["nickname"] + " " + (machines.Count + 1);
			foreach (var other in machines.Values.Distinct())
			{
				((JArray)other["others"]).Add(AsOther(kept));
				((JArray)kept["others"]).Add(AsOther(other));
			}
			return machines[id] = kept;
		}

		static JObject AsOther(JObject state)
		{
			var other = (JObject)state["others"][0].DeepClone();
			foreach (var key in new[] { "status", "privacy", "arrival_counts" }) other[key] = state["player"][key];
			return other;
		}

		JObject Player { get { return (JObject)data["player"]; } }
		JObject Status { get { return (JObject)Player["status"]; } }
		JObject Privacy { get { return (JObject)Player["privacy"]; } }

		JArray Section(string name)
		{
			return (JArray)data[name];
		}

		int NextId(string kind)
		{
			var ids = (JObject)data["next_ids"];
			int id = (int)ids[kind];
			ids[kind] = id + 1;
			return id;
		}

		static string Now()
		{
			return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
		}

		JObject CurrentJob()
		{
			int jobId = (int)Status["job_id"];
			foreach (JObject job in (JArray)Status["jobs"])
			{
				if ((int)job["ji"] == jobId)
				{
					return job;
				}
			}
			throw new Refusal(1, "job " + jobId + " not held");
		}

		static JObject Find(JArray list, string key, int id)
		{
			foreach (JObject item in list)
			{
				if ((int?)item[key] == id)
				{
					return item;
				}
			}
			return null;
		}

		static JObject Need(JArray list, string key, int id, string what)
		{
			var item = Find(list, key, id);
			if (item == null)
			{
				throw new Refusal(1, what + " " + id + " not found");
			}
			return item;
		}

		void Spend(string field, int amount)
		{
			int held = (int)Privacy[field];
			if (held < amount)
			{
				throw new Refusal(2, "not enough " + field);
			}
			Privacy[field] = held - amount;
		}
	}
}
