// Stands in for the platform SDK's chat server, which the SDK stand-in (stubs/Sollevik) asks through
// SdkConfig.Domain: the banned-word list and the check of a text against it (/ngword), and the chat
// filters, blocked users and messages (/chatfilters), kept in the stored data.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void AddChatSdkRoutes()
		{
			Route("/ngword", request =>
			{
				var words = Section("ngwords").Select(w => (string)w);
				if (request["text"] == null)
				{
					return new JObject { ["Ngwords"] = new JArray(words) };
				}
				var found = words.Where(w => request["text"].IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
				return new JObject { ["isValid"] = found.Length == 0, ["ngWords"] = new JArray(found) };
			});
			Route("/chatfilters", request => new JObject { ["List"] = Section("chatfilters").DeepClone() });
		}
	}
}
