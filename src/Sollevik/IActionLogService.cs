/*
 * Action logging: chat message records, a user id, boot and tap events, and named events with
 * parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using Sollevik.ChatSdk;

namespace Sollevik{
	public interface IActionLogService{
		void putRecords(ChatMessage message);
		void SetUserId(string userId);

		void LogBoot();
		void LogTap(string src,string dst);
		void LogEvent(string type,Dictionary<string,string> parameters);
	}
}
