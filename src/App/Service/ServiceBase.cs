using System.Reflection;

namespace App.Service
{
	/// <summary>
	/// サービスの基底クラス
	/// </summary>
	public class ServiceBase
	{
		/// <summary>
		/// Drops the cached answers of the service T: those whose type is one of T's response
		/// classes.
		/// </summary>
		public static void ClearApiCache<T>() where T : ServiceBase
		{
			var clearCache = typeof(HttpClient).GetMethod("ClearCache", BindingFlags.Public | BindingFlags.Static);
			foreach (var type in typeof(T).GetNestedTypes())
			{
				if (type.IsClass)
				{
					clearCache.MakeGenericMethod(type).Invoke(null, null);
				}
			}
		}
	}
}
