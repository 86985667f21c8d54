// Stand-in for the platform SDK's entry points (namespace Sollevik): Service, which hands out one
// implementation per service interface of src/Sollevik, and SdkConfig, the SDK's settings, read from
// the asset SdkConfig in a Resources folder (src/Assets/SollevikSDK/Resources/SdkConfig.asset.json).
using System;
using System.Collections.Generic;
using UnityEngine;
using Sollevik.Local;

namespace Sollevik
{
	public static class Service
	{
		static readonly Dictionary<Type, Func<object>> makers = new Dictionary<Type, Func<object>>
		{
			{ typeof(IPlatform), () => new Platform() },
			{ typeof(IAuthorizationService), () => new AuthorizationService() },
			{ typeof(ITermsService), () => new TermsService() },
			{ typeof(IInheritCodeService), () => new InheritCodeService() },
			{ typeof(IAgeVerificationService), () => new AgeVerificationService() },
			{ typeof(IPurchaseService), () => new PurchaseService() },
			// The action log is the SDK's own, in src/Sollevik/Services (found by name: it compiles
			// only with the AWS stand-in).
			{ typeof(IActionLogService), () => Activator.CreateInstance(Type.GetType("Sollevik.Services.ActionLogService", true)) },
		};
		static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
		static MonoBehaviour instance;

		public static T GetService<T>()
		{
			object service;
			if (!services.TryGetValue(typeof(T), out service))
				services[typeof(T)] = service = makers[typeof(T)]();
			return (T)service;
		}

		/// <summary>The SDK's object, "SollevikSDKGameObject": it runs the SDK's requests and timers.</summary>
		public static MonoBehaviour Object
		{
			get
			{
				if (instance == null)
				{
					var gameObject = new GameObject("SollevikSDKGameObject");
					UnityEngine.Object.DontDestroyOnLoad(gameObject);
					instance = gameObject.AddComponent<ServiceObject>();
				}
				return instance;
			}
		}
	}

	public class SdkConfig : ScriptableObject
	{
		static SdkConfig config;

		public static SdkConfig Config
		{
			get { return config ?? (config = Resources.Load<SdkConfig>("SdkConfig")); }
		}

		/// <summary>"production", or another mode for the sandbox.</summary>
		public string BridgeMode;
		public string ApplicationId;
		public string Version;
		public string GcmSenderId;
		/// <summary>host[:port] of the SDK's server, which Sollevik.Util.HttpClient asks.</summary>
		public string Domain;
	}
}

namespace Sollevik.Local
{
	public class ServiceObject : MonoBehaviour
	{
	}
}
