using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Game.Tests
{
	/// <summary>What the tests share: the checkout's root and a free port on this machine for a stand-in server.</summary>
	static class Play
	{
		public static string Root()
		{
			string root = AppContext.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "src", "Assets"))) root = Path.GetDirectoryName(root);
			return root;
		}

		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}
	}
}
