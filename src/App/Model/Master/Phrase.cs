namespace App.Model.Master
{
	/// <summary>
	/// フレーズ
	/// </summary>
	public class Phrase : ModelBase
	{
		/// <summary>
		/// The ID is a string here, unlike the numeric IDs of the other masters.
		/// </summary>
		public string id;
		public string key;
	}
}
