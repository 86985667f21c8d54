/*
 * Regions a chat service can be set to through IChatService.Region.
 */
using UnityEngine;

namespace Sollevik.ChatSdk{
	public enum ChatRegion{
		US,
		EU,
		ASIA,
	}
}
