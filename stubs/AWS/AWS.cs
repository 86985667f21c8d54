// Stand-in for the AWS SDK for Unity (namespaces Amazon.*) as the platform SDK calls it: Kinesis
// PutRecordAsync and STS AssumeRoleWithWebIdentityAsync send and keep nothing; their callbacks are
// answered at once with an AmazonServiceException, as when AWS cannot be reached.
using System;
using System.IO;
using Amazon.Runtime;

namespace Amazon
{
	public class RegionEndpoint
	{
		public static readonly RegionEndpoint APNortheast1 = new RegionEndpoint("ap-northeast-1");
		public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

		readonly string systemName;

		RegionEndpoint(string systemName)
		{
			this.systemName = systemName;
		}

		public override string ToString()
		{
			return systemName;
		}
	}

	public static class UnityInitializer
	{
		/// <summary>
		/// This does nothing in the stub. In the AWS SDK for Unity, this call sets the SDK up on
		/// the GameObject.
		/// </summary>
		public static void AttachToGameObject(UnityEngine.GameObject gameObject)
		{
		}
	}
}

namespace Amazon.Runtime
{
	public abstract class AWSCredentials
	{
	}

	public class AnonymousAWSCredentials : AWSCredentials
	{
	}

	public class AmazonServiceException : Exception
	{
		public AmazonServiceException(string message) : base(message)
		{
		}

		public string ErrorCode { get; set; }
	}

	public class AmazonServiceResult<TRequest, TResponse>
	{
		public TRequest Request { get; internal set; }
		public TResponse Response { get; internal set; }
		public Exception Exception { get; internal set; }
	}

	public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> result);

	static class Unreached
	{
		/// <summary>Answers a call with the failure of a service that cannot be reached.</summary>
		internal static void Answer<TRequest, TResponse>(TRequest request, AmazonServiceCallback<TRequest, TResponse> callback, RegionEndpoint region)
		{
			if (callback != null)
			{
				callback(new AmazonServiceResult<TRequest, TResponse> {
					Request = request,
					Exception = new AmazonServiceException("AWS (" + region + ") is not reachable from here; nothing was sent"),
				});
			}
		}
	}
}

namespace Amazon.Kinesis
{
	using Amazon.Kinesis.Model;

	public interface IAmazonKinesis
	{
		void PutRecordAsync(PutRecordRequest request, AmazonServiceCallback<PutRecordRequest, PutRecordResponse> callback);
	}

	public class AmazonKinesisClient : IAmazonKinesis
	{
		readonly RegionEndpoint region;

		public AmazonKinesisClient(AWSCredentials credentials, RegionEndpoint region)
		{
			// The credentials are ignored here; the SDK client signs its requests with them.
			this.region = region;
		}

		public void PutRecordAsync(PutRecordRequest request, AmazonServiceCallback<PutRecordRequest, PutRecordResponse> callback)
		{
			Unreached.Answer(request, callback, region);
		}
	}
}

namespace Amazon.Kinesis.Model
{
	public class PutRecordRequest
	{
		public MemoryStream Data { get; set; }
		public string PartitionKey { get; set; }
		public string StreamName { get; set; }
	}

	public class PutRecordResponse
	{
		public string SequenceNumber { get; set; }
	}
}

namespace Amazon.SecurityToken
{
	using Amazon.SecurityToken.Model;

	public class AmazonSecurityTokenServiceClient
	{
		readonly RegionEndpoint region;

		public AmazonSecurityTokenServiceClient(AWSCredentials credentials, RegionEndpoint region)
		{
			this.region = region;
		}

		public void AssumeRoleWithWebIdentityAsync(AssumeRoleWithWebIdentityRequest request,
			AmazonServiceCallback<AssumeRoleWithWebIdentityRequest, AssumeRoleWithWebIdentityResponse> callback)
		{
			Unreached.Answer(request, callback, region);
		}
	}
}

namespace Amazon.SecurityToken.Model
{
	public class AssumeRoleWithWebIdentityRequest
	{
		public string WebIdentityToken { get; set; }
		public string RoleSessionName { get; set; }
		public string RoleArn { get; set; }
	}

	public class AssumeRoleWithWebIdentityResponse
	{
		public Credentials Credentials { get; set; }
	}

	public class Credentials : AWSCredentials
	{
	}
}

namespace Amazon.Util.Internal.PlatformServices
{
	public class NetworkReachability
	{
	}

	public class ApplicationInfo
	{
	}

	public class ApplicationSettings
	{
	}

	public class EnvironmentInfo
	{
	}
}
