// Stands in for the platform SDK's server, which the SDK stand-in (stubs/Sollevik) asks through
// SdkConfig.Domain: the banned-word list and the check of a text against it (/ngword), the chat
// filters, blocked users and messages (/chatfilters), kept in the stored data, and the inherit codes
// with their passwords and players (/inheritcode), kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		readonly Dictionary<string, string[]> inheritCodes = new Dictionary<string, string[]>();

		void AddChatSdkRoutes()
		{
			Route("/inheritcode/create", request =>
			{
				// A new code for the player, or a new password on the player's own code.
				string code = request["code"];
				if (string.IsNullOrEmpty(request["password"]))
					throw new Refusal(400, "A password is needed.");
				if (string.IsNullOrEmpty(code))
					code = Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
				else if (!inheritCodes.ContainsKey(code) || inheritCodes[code][1] != request["player"])
					throw new Refusal(404, "The inherit code is unknown.");
				inheritCodes[code] = new[] { request["password"], request["player"] };
				return new JObject { ["code"] = code };
			});
			Route("/inheritcode/authorize", request =>
			{
				string[] kept;
				if (!inheritCodes.TryGetValue(request["code"] ?? "", out kept) || kept[0] != request["password"])
					throw new Refusal(404, "The inherit code or password is wrong.");
				return new JObject { ["player"] = kept[1] };
			});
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
