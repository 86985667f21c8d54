// Stand-in for the Growthbeat SDK (Growthbeat, GrowthPush, GrowthLink, IntentHandler; global
// namespace): singletons that accept the calls and send nothing; no device token is ever granted.
public class Growthbeat
{
	static readonly Growthbeat instance = new Growthbeat();

	public static Growthbeat GetInstance()
	{
		return instance;
	}

	public void SetLoggerSilent(bool silent)
	{
	}
}

public class GrowthPush
{
	public enum Environment
	{
		Production,
	}

	static readonly GrowthPush instance = new GrowthPush();

	public static GrowthPush GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Empty here, so the ids and environment go nowhere, whereas the Growthbeat SDK sets up its
	/// client with them.
	/// </summary>
	public void Initialize(string applicationId, string credentialId, Environment environment)
	{
	}

	public void RequestDeviceToken(string senderId)
	{
	}

	public void ClearBadge()
	{
	}

	public void SetTag(string name, string value = null)
	{
	}

	public void TrackEvent(string name, string value = null)
	{
	}

	public void SetDeviceTags()
	{
	}
}

public class GrowthLink
{
	static readonly GrowthLink instance = new GrowthLink();

	public static GrowthLink GetInstance()
	{
		return instance;
	}

	public void Initialize(string applicationId, string credentialId)
	{
	}
}

public class IntentHandler
{
	static readonly IntentHandler instance = new IntentHandler();

	public static IntentHandler GetInstance()
	{
		return instance;
	}

	public void AddNoopIntentHandler()
	{
	}

	public void AddUrlIntentHandler()
	{
	}

	public void AddCustomIntentHandler(string gameObjectName, string methodName)
	{
	}
}
