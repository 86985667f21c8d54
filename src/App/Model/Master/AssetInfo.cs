using System;


namespace App.Model.Master
{
	/// <summary>アセット情報</summary>
	public class AssetInfo : ModelBase
	{
		/// <summary>アセット名</summary>
		public string				bundle_name;
		/// <summary>プラットフォーム</summary>
		public string				platform;
		/// <summary>言語</summary>
		public string				language;
		/// <summary>ハッシュ値</summary>
		public string				hash;
		/// <summary>crc値</summary>
		public UInt32				crc;
		/// <summary>容量</summary>
		public int					capacity;
	}
}
