/*
 * Models avatar part master data. An AvatarParts record carries a gender and a part kind, plus
 * eye, mouth and hair content types. Each content type turns stored names into texture, mask,
 * sprite or model paths under avatar. Eye and mouth lookups key their emotion dictionaries by the
 * Emotion member's name, so an entry is found only when its key matches that name exactly. A
 * missing emotion entry is logged and yields an empty string instead of an exception. Lookups by
 * id go through ArrayMasterCacher with AvatarPartsCacher, and AvatarVoice turns a voice key into a
 * code string from a fixed table.
 */
using System;
using System.Collections.Generic;
using App;
using App.Util;
using JsonFx;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Util;
using BattleServer.Shared.UnityWrap;

namespace App.Model.Master
{

	[System.Serializable]
	public class AvatarParts : ModelBase
	{

		/// <summary>
		/// Genders are stored as the ints 1 and 2 in gender, and the two strings are the matching
		/// text names.
		/// </summary>
		public const int GENDER_MALE_INT = 1;
		public const int GENDER_FEMALE_INT = 2;
		public const string GENDER_MALE_STR = "male";
		public const string GENDER_FEMALE_STR = "female";

		/// <summary>
		/// Dates arrive as strings and are parsed only when open_date or close_date is read.
		/// </summary>
		[JsonName(Name = "open_date")]
		public string openDateString;
		[JsonName(Name = "close_date")]
		public string closeDateString;
		public int id;
		public int gender;
		public int is_player;
		public AvatarPart parts;
		public HairStyle hair_content;
		public MouthType mouth_content;
		public EyeType eye_content;

		/// <summary>
		/// DateTime.Parse runs on every access and uses the current culture. A null string throws
		/// ArgumentNullException and an unparseable one throws FormatException.
		/// </summary>
		public System.DateTime open_date { get { return System.DateTime.Parse( openDateString ); } }
		public System.DateTime close_date { get { return System.DateTime.Parse( closeDateString ); } }

		/// <summary>
		/// Explicit values fix eye at 0, mouth at 1 and hair at 2, whatever order the members are
		/// listed in.
		/// </summary>
		public enum AvatarPart : int
		{
			eye		= 0,
			mouth	= 1,
			hair	= 2,
		}

		/// <summary>
		/// EyeType and MouthType use these member names as dictionary keys through ToString, so
		/// renaming a member stops it matching data keyed by the old name. The implicit values run
		/// from normal at 0 to wink at 15.
		/// </summary>
		public enum Emotion : int
		{
			normal,						// 通常

			blink,						// 瞬き
			talk,						// 口動かし
			smile,						// にっこり
			laugh,						// 笑顔
			angry,						// 怒り
			serious,					// 真剣
			shout,						// 叫び
			suspicion,					// 疑惑

			trouble,					// トラブル
			disgusted,					// 嫌悪
			scornful,					// 冷笑
			sad,						// 悲しみ
			surprise_joke,				// ドキッ！（おどけ)
			surprise_serious,			// どよめき（真剣)
			wink,						// ウインク
		}

		// 通常顔のファイル名
		public static string GetFaceFileName( int gender )
		{
			// Only gender 1 selects the male face file; 2 and every other value fall through to
			// the female file.
			return gender == GENDER_MALE_INT ? "ogmfc000000/ogmfc000000" : "ogffc000000/ogffc000000";
		}

		// 通常顔のパス
		public static string GetFacePath( int gender )
		{
			return BattleServer.Shared.Util.Util.PathCombine( "avatar", "face" );
		}

		public static AvatarParts GetAvatarParts( int id, AvatarPart avatarPart, int gender )
		{
			// Passes id, part and gender unchanged to FindFromID on the shared AvatarPartsCacher
			// instance.
			return ArrayMasterCacher<AvatarPartsCacher, AvatarParts>.Instance().FindFromID( id, avatarPart, gender );
		}

		// 目
		[System.Serializable]
		public class EyeType : ModelBase
		{
			public int id;
			private const string PATH = "emotion/eye/";
			/// <summary>
			/// Maps each emotion name to an inner dictionary whose texture and mask_texture entries
			/// the getters below read.
			/// </summary>
			public String_StringStringDictionary_Dictionary emotion;

			/// <summary>
			/// Logs and returns false when the emotion has no entry at all. It does not check that
			/// a texture key exists inside that entry.
			/// </summary>
			private bool IsValidTexture( Emotion emotion )
			{
				if ( !this.emotion.ContainsKey( emotion.ToString() ) )
				{
					DebugWrap.Log( "[Eye] No texture in emotion named " + emotion, true );
					return false;
				}
				return true;
			}

			/// <summary>
			/// Returns the raw texture name with any _r left in it. Returns empty when the emotion
			/// is missing, and uses normal when no emotion is given.
			/// </summary>
			public string GetTextureFileName( Emotion emotion = Emotion.normal )
			{
				if( false == IsValidTexture( emotion ) ) { return string.Empty; }

				return this.emotion[emotion.ToString()]["texture"];
			}

			public string GetTexturePath( Emotion emotion )
			{
				if( false == IsValidTexture( emotion ) ) { return string.Empty; }

				// Replace removes every _r in the name, not only a trailing one, before the name
				// is combined with avatar and emotion/eye/. For example, a name abc_r becomes abc.
				return BattleServer.Shared.Util.Util.PathCombine( BattleServer.Shared.Util.Util.PathCombine( "avatar", PATH ), this.emotion[emotion.ToString()]["texture"].Replace( "_r", string.Empty ) );
			}

			public string GetSpriteName()
			{
				// Reads only the normal entry and returns empty without logging when that entry is
				// absent.
				if( emotion.ContainsKey( Emotion.normal.ToString() ) == false )	return string.Empty;

				return emotion[Emotion.normal.ToString()]["texture"].Replace( "_r", string.Empty );
			}

			/// <summary>
			/// Returns true only when the emotion exists and its mask_texture is non-empty. A
			/// missing emotion is logged, while an empty mask returns false without a log.
			/// </summary>
			private bool IsInvalidMask( Emotion emotion )
			{
				if ( !this.emotion.ContainsKey( emotion.ToString() ) )
				{
					DebugWrap.Log( "[Eye] No MaskFileName in emotion named " + emotion, true );
					return false;
				}

				if ( this.emotion[emotion.ToString()]["mask_texture"].Length == 0 )
				{
					return false;
				}

				return true;
			}

			public string GetMaskFileName( Emotion emotion )
			{
				if ( false == IsInvalidMask( emotion ) ) { return string.Empty; }

				return this.emotion[emotion.ToString()]["mask_texture"];
			}

			public string GetMaskPath( Emotion emotion )
			{
				if ( false == IsInvalidMask( emotion ) ) { return string.Empty; }

				// Strips every _m from the mask name, the same way GetTexturePath strips _r from
				// texture names.
				return BattleServer.Shared.Util.Util.PathCombine( BattleServer.Shared.Util.Util.PathCombine( "avatar", PATH ), this.emotion[emotion.ToString()]["mask_texture"].Replace( "_m", string.Empty ) );
			}

		}

		// 口
		[System.Serializable]
		public class MouthType : ModelBase
		{
			public int id;
			/// <summary>
			/// Unlike EyeType, this maps each emotion name straight to a single texture file name.
			/// </summary>
			public StringStringDictionary emotion;
			public string thumbnail;

			public string GetTextureFileName( Emotion emotion = Emotion.normal )
			{

				if( !this.emotion.ContainsKey( emotion.ToString() ) )
				{
					DebugWrap.Log( "[Mouth] No TextureFileName in emotion named " + emotion, true );
					return string.Empty;
				}

				return this.emotion[emotion.ToString()];
			}

			public string GetTexturePath( Emotion emotion )
			{
				if ( !this.emotion.ContainsKey( emotion.ToString() ) )
				{
					DebugWrap.Log( "[Mouth] No TextureFileName in emotion named " + emotion, true );
					return string.Empty;
				}

				// Returns the stored name unmodified, so an _r stays in this path while
				// GetSpriteName removes it.
				return BattleServer.Shared.Util.Util.PathCombine( BattleServer.Shared.Util.Util.PathCombine( "avatar", "emotion/mouth" ), this.emotion[emotion.ToString()] );
			}

			public string GetSpriteName()
			{
				if( emotion.ContainsKey( Emotion.normal.ToString() ) == false )	return string.Empty;

				return emotion[Emotion.normal.ToString()].Replace( "_r", string.Empty );
			}

		}

		// 髪型
		[System.Serializable]
		public class HairStyle : ModelBase
		{
			public int id;
			public string name;
			[JsonName(Name = "normal_model")]
			public string normalModel;
			[JsonName(Name = "helmet_model")]
			public string helmetModel;
			[JsonName(Name = "small_model")]
			public string smallModel;
			[JsonName(Name = "small2_model")]
			public string small2Model;
			public string thumbnail;

			private const string PATH = "hair/";

			public string GetSpriteName()
			{
				return normalModel;
			}

			// 髪型の種類ごとに対応するモデル名を返す
			public string GetModelFileName( Artifact.Hair hair )
			{
				// Starts empty so that the none case, which only logs an error, returns an empty
				// string.
				string				retVal = string.Empty;

				switch( hair )
				{
				case Artifact.Hair.normal:
				// Because default shares the normal branch, any Hair value not listed here yields
				// normalModel.
				default:					{ retVal = normalModel;	}break;
				case Artifact.Hair.helmet:	{ retVal = helmetModel;	}break;
				case Artifact.Hair.small:	{ retVal = smallModel;	}break;
				case Artifact.Hair.small2:	{ retVal = small2Model;	}break;
				case Artifact.Hair.none:	{ DebugWrap.LogError( "Can' Call!!! HairStyle is None."				);	}break;
				}

				return retVal;
			}

			// 髪型の種類ごとに対応するモデルパスを返す
			public string GetModelPath( Artifact.Hair hair )
			{
				// Calls GetModelFileName on every call, so passing none logs the error here as
				// well.
				return BattleServer.Shared.Util.Util.PathCombine( BattleServer.Shared.Util.Util.PathCombine( "avatar", "hair" ), GetModelFileName( hair ) );
			}
		}
	}

	// アバターをいっぺんに表現するためのテーブル
	[System.Serializable]
	public class AvatarSet : ModelBase
	{
		public int id;
		public Avatar avatar;
	}

	// アバターボイスキーテーブル
	public class AvatarVoice : ModelBase
	{
		/// <summary>
		/// Fixed table from voice keys to four-digit code strings. Keys use the default
		/// case-sensitive string comparison.
		/// </summary>
		private static Dictionary<string, string> dictVoice = new Dictionary<string, string> 
				{
				{ "attack_s1", "0010" },
				{ "attack_s2", "0020" },
				{ "attack_l1", "0030" },
				{ "attack_l2", "0040" },
				{ "damage_s1", "0050" },
				{ "damage_s2", "0060" },
				{ "damage_l1", "0070" },
				{ "damage_l2", "0080" },
				{ "win",       "0090" },
				{ "lose",      "0100" },
				{ "special1",  "0110" },
				{ "special2",  "0120" },
				{ "special3",  "0130" },
				{ "special4",  "0140" },
				{ "special5",  "0150" },
				{ "skill1",    "0160" },
				{ "skill2",    "0170" },
				{ "magic1",    "0180" },
				{ "magic2",    "0190" },
				{ "heal_s1",   "0200" },
				{ "heal_l1",   "0210" },
				{ "buff",      "0220" },
				{ "revive",    "0230" },
				{ "continue",  "0240" },
				{ "dodge",     "0250" },
				{ "guard",     "0260" },
				{ "favorite1", "0270" },
				{ "favorite2", "0280" },
				{ "greeting1", "0290" }, 
				{ "greeting2", "0300" },  
				{ "laugh_s",   "0310" },  
				{ "laugh_l",   "0320" },  
				{ "surprise_s","0330" },  
				{ "surprise_l","0340" },  
				{ "anger",     "0350" },  
				{ "fury",      "0360" },
				{ "joy_s",     "0370" },  
				{ "joy_l",     "0380" },  
				{ "sigh",      "0390" }, 
				{ "dejected",  "0400" },
				{ "yes",       "0410" },  
				{ "no",        "0420" },  
				{ "doubt",     "0430" },  
				{ "notinterested", "0440" },
				{ "provoke",   "0450" }, 
				{ "shy",       "0460" }, 
				{ "thank",     "0470" },
				{ "betroubled","0480" },
				{ "hot",       "0490" },
				{ "cold",      "0500" }, 
				{ "departure", "0510" },
				{ "goodbye",   "0520" },
				{ "farewell",  "0530" },
				{ "hello",     "0540" },
				{ "goodevening","0550" }
				};

		public static string GetName( string key )
		{
			// The Dictionary indexer throws KeyNotFoundException for a key not in the table and
			// ArgumentNullException for null.
			return dictVoice[key];
		}
	}
}
