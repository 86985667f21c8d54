/*
 * Declares serializable settings records for battle server timing, connection, battle conditions,
 * stage factors, cache, guild, evolve judgement and skill-token display. They are filled from JSON
 * whose keys JsonName maps onto fields. The types hold data only; field initializers give their
 * starting values, and the dictionaries start empty instead of null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx;
using BattleServer.Shared.Util;
using App.Util;
using App.Model.Master;
using BattleServer.Shared.Logic;

namespace App.Model.Master
{
	/// <summary>
	/// Both wave time limits start at 30 before the wtls and wtlm keys are applied.
	/// </summary>
	[System.Serializable]
	public class BattleServerConfig
	{
		[JsonName(Name = "wtls")]
		public float waveTimeLimitSingle = 30f;
		[JsonName(Name = "wtlm")]
		public float waveTimeLimitMulti = 30f;
	}
	

	//バトルネットワーク設定テーブル
	[System.Serializable]
	public class BattleConnectionConfig
	{
		public int retry_interval;
		public int wait_enter;
		public int single_user_network;
	}
	
	//バトルコンディション設定テーブル
	[System.Serializable]
	public class BattleConditionConfig
	{
		public int max_level;
		public int max_total_power;
		public int max_total_job_level;
	}

	//ステージ設定
	[System.Serializable]
	public class StageConditionConfig
	{
		public float volcano	= 0.05f;
		public float snow		= 1.5f;
		public float marsh		= 1.5f;
		public float miasma		= 0.5f;
		public float thicket	= 0.1f;
	}

	//レート設定
	[System.Serializable]
	public class RatioConfig
	{
		public float a;
		public float b;
		public float n;
	}

	//キャッシュ設定
	[System.Serializable]
	public class CacheConfig
	{
		/// <summary>
		/// complessEnabled has no initializer and starts false.
		/// </summary>
		[JsonName(Name = "ce")]
		public bool complessEnabled;
		[JsonName(Name = "ed")]
		public int expirationDelay	= 1209600; //MIN到達後2週間(60*60*24*14)
		[JsonName(Name = "mad")]
		public int maximumAvailableDiskSpace = 419430400; //400*1024*1024
	}

	//ギルド設定
	[System.Serializable]
	public class GuildConfig
	{
		[JsonName(Name = "lupi")]
		public int nameChangeLupi		= 10000;
		[JsonName(Name = "max_member_num")]
		public int maxMemberNumber		= 25;
		[JsonName(Name = "max_guild_level")]
		public int maxGuildLevel		= 15;
	}

	//エボルブ召喚石判定設定
	[System.Serializable]
	public class EvolveArtifacts
	{
		/// <summary>
		/// Each category maps string keys to integers and starts as an empty dictionary, so reading
		/// one needs no null check before data arrives. animatype nests one such dictionary under
		/// each string key.
		/// </summary>
		[JsonName(Name = "weapon")]
		public StringInt32Dictionary	weapon		= new StringInt32Dictionary();
		[JsonName(Name = "guard")]
		public StringInt32Dictionary	guard		= new StringInt32Dictionary();
		[JsonName(Name = "character")]
		public StringInt32Dictionary	character	= new StringInt32Dictionary();
		[JsonName(Name = "collabo")]
		public StringInt32Dictionary	collabo		= new StringInt32Dictionary();
		[JsonName(Name = "monster")]
		public StringInt32Dictionary	monster		= new StringInt32Dictionary();
		[JsonName(Name = "job")]
		public StringInt32Dictionary	job			= new StringInt32Dictionary();
		[JsonName(Name = "animatype")]
		public Dictionary<string, StringInt32Dictionary>	animatype	= new Dictionary<string, StringInt32Dictionary>();
	}

	[System.Serializable]
	public class SkillTokenViewConfig
	{
		[JsonName(Name = "time")]
		public float time;
		/// <summary>
		/// scale starts at 1 while time starts at 0.
		/// </summary>
		[JsonName(Name = "scale")]
		public float scale = 1f;
	}

}
