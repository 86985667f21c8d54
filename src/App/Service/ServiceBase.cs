namespace App.Service
{
	/// <summary>
	/// サービスの基底クラス
	/// </summary>
	public class ServiceBase
	{
	}
}
