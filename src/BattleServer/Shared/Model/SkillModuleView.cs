/*
 * Describes how a skill is shown, as a set of nested module classes. Each field is tagged with the
 * JSON key that JsonFx uses for it. Wait, Move and Action are single objects created with every
 * instance. The damage, heal, status, effect, audio and viewer-only entries are arrays left null
 * until assigned, so readers must check them before looping. Every delay-based module inherits a
 * Time from DelayModule.
 */
using BattleServer.Shared.Message;
using JsonFx;
using System;

namespace BattleServer.Shared.Model
{
	[Serializable]
	public class SkillModuleView
	{
		#region Module Structure
		public enum MovePosition
		{
			Assault,
			Front,
			OnSite
		}

		[Serializable]
		public class WaitModule
		{
			/// <summary>
			/// new int() is 0, so a fresh WaitModule has motion 0 and no effect name.
			/// </summary>
			[JsonName(Name = "motion")]
			public int Motion = new int();
			[JsonName(Name = "effect")]
			public string Effect;
		}

		[Serializable]
		public class MoveModule
		{
			/// <summary>
			/// Position is an int that starts at 0; Distance starts at 5.
			/// </summary>
			[JsonName(Name = "position")]
			public int Position = new int();
			[JsonName(Name = "distance")]
			public float Distance = 5f;
		}

		[Serializable]
		public class ActionModule
		{
			[JsonName(Name = "extra_motion")]
			public string ExtraMotion;
			/// <summary>
			/// The defaults give motion 200 with no looping; LoopStart and LoopEnd default to 0.4
			/// and 0.6.
			/// </summary>
			[JsonName(Name = "motion")]
			public int Motion = 200;
			[JsonName(Name = "loop")]
			public int LoopCount = 0;
			[JsonName(Name = "loop_start")]
			public float LoopStart = 0.4f;
			[JsonName(Name = "loop_end")]
			public float LoopEnd = 0.6f;
		}

		public enum EffectPosition
		{
			Aim,
			Self,
			World,
			AllTarget,
			AllEnemy,
			AllAlly,
			AllCharacter
		}

		/// <summary>
		/// Base of every delay-triggered module; Time defaults to 0.
		/// </summary>
		public class DelayModule
		{
			[JsonName(Name = "time")]
			public float Time = 0;
		}

		[Serializable]
		public class HpDamageModule : DelayModule
		{
			/// <summary>
			/// Defaults to -1, which lies below any valid array index.
			/// </summary>
			[JsonName(Name = "eff_idx")]
            public int EffectIndex = -1;
		}

		[Serializable]
		public class HpHealModule : DelayModule
		{
		}

		[Serializable]
		public class MpDamageModule : DelayModule
		{
		}

		[Serializable]
		public class MpHealModule : DelayModule
		{
		}

		[Serializable]
		public class StatusModule : DelayModule
		{
		}

		[Serializable]
		public class EffectModule : DelayModule
		{
			[JsonName(Name = "prefab")]
			public string Prefab;
			[JsonName(Name = "position")]
			public EffectPosition Position = new EffectPosition();
		}

		[Serializable]
		public class AudioModule : DelayModule
		{
			[JsonName(Name = "clip")]
			public string Clip;
		}

		[Serializable]
		public class HitEffect
		{
			[JsonName(Name = "ev_time")]
			public float EventTime;
			[JsonName(Name = "eff_name")]
			public string EffectName;
			[JsonName(Name = " eff_time")]
			public float EffectTime;
			[JsonName(Name = "se_name")]
			public string SeName;
			[JsonName(Name = "se_time")]
			public float SeTime;
		}

		[Serializable]
		public class SkillTokenModule : DelayModule
		{

		}
		#endregion

		#region Parameters
		#region Event Triggered
		/// <summary>
		/// These three are created with each instance, so they are never null unless reassigned.
		/// </summary>
		[JsonName(Name = "wait")]
		public WaitModule Wait = new WaitModule();
		[JsonName(Name = "move")]
		public MoveModule Move = new MoveModule();
		[JsonName(Name = "action")]
		public ActionModule Action = new ActionModule();
		#endregion

		#region Delay Triggered
		/// <summary>
		/// These arrays have no initializer, so each stays null until deserialization or code
		/// assigns it.
		/// </summary>
		[JsonName(Name = "hp_damage")]
		public HpDamageModule[] HpDamage;
		[JsonName(Name = "mp_damage")]
		public MpDamageModule[] MpDamage;
		[JsonName(Name = "hp_heal")]
		public HpHealModule[] HpHeal;
		[JsonName(Name = "mp_heal")]
		public MpHealModule[] MpHeal;
		[JsonName(Name = "status")]
		public StatusModule[] Status;
		[JsonName(Name = "effect")]
		public EffectModule[] Effect;
		[JsonName(Name = "audio")]
		public AudioModule[] Audio;
		/// <summary>
		/// AnimaAudio reuses AudioModule, so its entries also carry a clip and a delay time.
		/// </summary>
		[JsonName(Name = "anima_audio")]
		public AudioModule[] AnimaAudio;
		#endregion

		#region Viewer Only

		[JsonName(Name = "hit_effect")]
		public HitEffect[] HitEffects;
		[JsonName(Name = "crit_cam")]
		public string[] CriticalCameras;
		[JsonName(Name = "balloon")]
		public string BalloonTextKey;
		[JsonName(Name = "sp_cam")]
		public string[] SpecialCameras;
		[JsonName(Name = "an_sp_cam")]
		public string[] AnimaSpecialCameras;
		[JsonName(Name = "skill_token")]
		public SkillTokenModule[] SkillToken;
		#endregion
		#endregion
	}
}
