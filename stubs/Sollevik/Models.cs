// Stand-in for the platform SDK's data types (namespace Sollevik): the results and errors that the
// services of src/Sollevik/I*.cs hand to their callbacks. Plain holders with the members src/ reads.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Sollevik
{
	public class Model
	{
	}

	public class ModelList<T> : Model
	{
		public List<T> List;
	}

	public class Error : Model
	{
		/// <summary>A request that got no answer in time.</summary>
		public static Error Timeout
		{
			get { return new Error(-1001, "request timeout"); }
		}

		public int Code;
		public string Message;
		public Hashtable Payload;

		/// <summary>A failed request: its error text, and the HTTP status as the code where there is one.</summary>
		public Error(WWW www) : this(StatusOf(www), www.error)
		{
		}

		public Error(Exception exception) : this(-1, exception.Message)
		{
		}

		public Error(int code, string message) : this(code, message, null)
		{
		}

		public Error(int code, string message, Hashtable payload)
		{
			Code = code;
			Message = message;
			Payload = payload;
		}

		static int StatusOf(WWW www)
		{
			int code;
			string status;
			if (www.responseHeaders.TryGetValue("STATUS", out status)
				&& status.Split(' ').Length > 1 && int.TryParse(status.Split(' ')[1], out code))
				return code;
			return -1;
		}
	}

	public class Session : Model
	{
		public string SessionId;
		public string Guid;
		public string ResetToken;
		public string Platform;
		public string PhotonAppId;
		public string AppId;
		public string Country;
		public string Store;
	}

	public class Credential : Model
	{
		public string DeviceModel;
		public string DeviceVersion;
	}

	public class PermissionRequest : Model
	{
		public bool result;
	}

	public class Terms : Model
	{
		/// <summary>Whether the player has agreed to the app's terms.</summary>
		public bool App;
	}

	public class Agreement : Model
	{
	}

	public class AgeVerification : Model
	{
	}

	public class InheritCode : Model
	{
		public string Code;
	}

	public class Product : Model
	{
	}

	public class Balance : Model
	{
	}

	public class Currency : Model
	{
		public int PaidQuantity;
		public int FreeQuantity;
	}

	public class CurrencyInfo : Model
	{
		public Currency Currency;
		public string Operation;
	}
}

namespace Sollevik.ChatSdk
{
	/// <summary>A chat message as the chat SDK sends it: JSON, then Base64.</summary>
	public class ChatMessage : Model
	{
		public string channelId;
		public string guid;
		public string messageId;
		[JsonFx.JsonName("params")]
		public Hashtable messages;
	}

	/// <summary>An entry of the server's chat filter: a blocked user (Type "guid") or message (Type "message").</summary>
	public class Filter : Model
	{
		public string Type;
		public string Guid;
		public string MessageId;
	}

	/// <summary>The server's banned-word list.</summary>
	public class Nglist : Model
	{
		public List<string> Ngwords;
	}

	/// <summary>The server's verdict on one text.</summary>
	public class Ngword : Model
	{
		public bool isValid;
		public string[] ngWords;
	}
}
