/*
 * Holds avatar colour master rows. Each row has an id, the part it colours, a contents block with
 * thumbnail and color strings, and open and close date strings that are parsed on demand.
 * GetMaster finds a row by id and part through the avatar colour cache. It then turns the row's
 * contents into a caller-chosen type, for example one with color and thumbnail fields, by writing
 * the contents to JSON and reading them back.
 */
using System;

namespace App.Model.Master
{
	[Serializable]
	public class AvatarColorContents
	{
		public string thumbnail;
		public string color;
	}

	[Serializable]
	public class AvatarColor : ModelBase
	{
		public enum AvatarColorPart
		{
			eye,		// 目
			hair,		// 髪
			skin,		// 肌
			artifact,	// アーティファクト

		}

		[Serializable]
		public class EyeColor : ModelBase
		{
			public int id;
			public string color;
			public string thumbnail;
		}

		[Serializable]
		public class SkinColor : ModelBase
		{
			public int id;
			public string color;
			public string thumbnail;
		}

		[Serializable]
		public class HairColor : ModelBase
		{
			public int id;
			public string color;
			public string thumbnail;
		}

		[Serializable]
		public class ArtifactColor : ModelBase
		{
			public int id;
			public string color;
			public string thumbnail;
		}

		public int      						id;
		public int      						is_player;
		public AvatarColorPart					parts;
		public AvatarColorContents				contents;

		[JsonFx.JsonName(Name = "open_date")]
		public string     openDateString;
		[JsonFx.JsonName(Name = "close_date")]
		public string     closeDateString;

		/// <summary>
		/// Parses on every access, and DateTime.Parse throws on a null or unparseable string.
		/// </summary>
		public DateTime open_date
		{
			get{ return DateTime.Parse( this.openDateString ); }
		}

		public DateTime close_date
		{
			get{ return DateTime.Parse( this.closeDateString ); }
		}

		/// <summary>
		/// The JSON round-trip copies the contents into any type whose field names match its keys.
		/// </summary>
		public T	DeserializeContents<T>()
		{
			return BattleServer.Shared.Util.JsonSerializer.Deserialize<T>( JsonFx.JsonWriter.Serialize( this.contents ) );
		}

		/// <summary>
		/// 要素番号から色定義を取得する
		/// </summary>
		/// <returns></returns>
		/// <param name="id">要素番号</param>
		/// <param name="avatarColorPart">色を取得するパートを列挙型で指定</param>
		public static T	GetMaster <T>( int id, AvatarColorPart avatarColorPart )
		{
			var	master = BattleServer.Shared.Logic.ArrayMasterCacher<BattleServer.Shared.Logic.AvatarColorCacher, AvatarColor>.Instance().FindFromID( id, avatarColorPart );
			return master.DeserializeContents<T>();
		}
	}
}
