using System.Collections;
using IPAddress = System.Net.IPAddress;
using IPEndPoint = System.Net.IPEndPoint;
using System.Net.Sockets;
using System.Threading;
using App.Service;
using BattleServer.Shared.Logic;
using UnityEngine;
using Xunit;

namespace Game.Tests.Network
{
	/// <summary>
	/// SendWWW, the transport every service request goes through, against the stand-in game server
	/// started here on a free port.
	/// </summary>
	[Collection("Engine")]
	public class SendWWWTest
	{
		static HttpResponse Send(string url, byte[] data, Hashtable headers, out int callbackThread)
		{
			HttpResponse response = null;
			int thread = 0;
			SendWWW.Instance.Send(url, data, headers, false, r =>
			{
				response = r;
				thread = Thread.CurrentThread.ManagedThreadId;
			});
			Assert.True(Engine.RunUntil(() => response != null, 20f));
			callbackThread = thread;
			return response;
		}

		[Fact]
		public void FormPostReachesTheServerAndItsAnswerComesBackOnTheFrameLoop()
		{
			Engine.Reset();
			var server = GameServer.Server.Start(Play.FreePort());
			try
			{
				var headers = new Hashtable { { "Content-Type", "application/x-www-form-urlencoded" }, { "App-Version", "1.13.5" } };
				var form = new WWWForm();
				form.AddField("genuine_check", "1");
				HttpResponse response = null;
				int callbackThread = 0;
				SendWWW.Instance.Send("http://127.0.0.1:" + server.Port + "/v1_13_5/user/get?format=json", form.data, headers, false, r =>
				{
					response = r;
					callbackThread = Thread.CurrentThread.ManagedThreadId;
				});
				// One request at a time: the next waits while this one is out.
				Assert.True(SendWWW.Instance.IsLock);
				Assert.True(Engine.RunUntil(() => response != null, 20f));

				Assert.Equal(Thread.CurrentThread.ManagedThreadId, callbackThread);
				Assert.False(response.isError);
				Assert.Equal(HttpStatusCode.Ok, response.header.StatusCode);
				Assert.StartsWith("application/json", response.header.ContentType);
				Assert.False(string.IsNullOrEmpty(response.header.Date));
				Assert.Contains("\"nickname\"", response.ToString());
				Assert.False(SendWWW.Instance.IsLock);
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void NoServerAndNoAnswerInTimeGiveTheTimeoutAnswer()
		{
			Engine.Reset();
			int callbackThread;
			var refused = Send("http://127.0.0.1:" + Play.FreePort() + "/v1_13_5/user/get", null, new Hashtable(), out callbackThread);
			Assert.True(refused.isError);
			Assert.Equal(HttpStatusCode.RequestTimeout, refused.header.StatusCode);

			// A server that takes the connection and never answers.
			var silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			try
			{
				SendWWW.Instance.timeout = 0.5f;
				var response = Send("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/v1_13_5/user/get", null, new Hashtable(), out callbackThread);

				Assert.True(response.isError);
				Assert.Equal(HttpStatusCode.RequestTimeout, response.header.StatusCode);
				Assert.Equal("Time out error", response.meta.message);
				Assert.False(SendWWW.Instance.IsLock);
			}
			finally
			{
				silent.Stop();
			}
		}
	}
}
