// Stand-in for HOTween's tweens (namespace Holoville.HOTween): Tweener moves the named properties or
// fields of one target, Sequence plays tweens inserted at given times, TweenParms sets them up,
// EaseType and LoopType shape the motion. See HOTween.cs.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
	/// <summary>
	/// Only these easings exist here, while HOTween's EaseType has more, such as EaseInOutQuad,
	/// EaseInSine and EaseInElastic.
	/// </summary>
	public enum EaseType
	{
		Linear,
		EaseInQuad,
		EaseOutQuad,
		EaseOutCubic,
		EaseInQuart,
		EaseOutQuart,
		EaseInOutQuart,
		EaseInExpo,
		EaseOutExpo,
		EaseOutCirc,
		EaseOutSine,
		EaseInOutSine,
		EaseInBack,
		EaseOutBack,
		EaseOutElastic,
	}

	/// <summary>
	/// HOTween also has Incremental looping, which this stub lacks.
	/// </summary>
	public enum LoopType
	{
		Restart,
		Yoyo,
	}

	/// <summary>What a callback given with parameters receives.</summary>
	public class TweenEvent
	{
		/// <summary>
		/// Carries only the callback's parameters, while HOTween's TweenEvent also gives the tween
		/// that raised it.
		/// </summary>
		internal TweenEvent(object[] parms)
		{
			this.parms = parms;
		}

		public object[] parms { get; private set; }
	}

	/// <summary>A tween or a sequence, as HOTween keeps them while they run.</summary>
	public abstract class TweenComponent
	{
		internal Sequence sequence;
		internal bool killed;
		internal bool paused;
		internal bool complete;
		internal float elapsed;

		public bool isComplete
		{
			get { return complete; }
		}

		internal bool IsPlaying
		{
			get { return !killed && !paused && !complete; }
		}

		internal abstract bool Has(object target);

		internal abstract bool HasId(string id);

		/// <summary>Moves to the given time (seconds since the tween was made or, in a sequence, reached).</summary>
		internal abstract void GoTo(float time);

		internal void Advance(float deltaTime)
		{
			GoTo(elapsed + deltaTime);
		}

		public void Play()
		{
			paused = false;
			if (sequence == null && !killed && !complete)
			{
				HOTween.Add(this);
			}
		}

		/// <summary>
		/// Internal here and reached only through HOTween.Pause, whereas in HOTween Pause is public
		/// on each tween and sequence.
		/// </summary>
		internal void Pause()
		{
			paused = true;
		}

		public virtual void Kill()
		{
			killed = true;
			HOTween.Remove(this);
		}

		public abstract void Complete();
	}

	public class Tweener : TweenComponent
	{
		class PropertyTween
		{
			public MemberInfo member;
			public Type type;
			public object value;
			public bool relative;
			public object start;
			public object end;
		}

		readonly object target;
		readonly float duration;
		readonly TweenParms parms;
		readonly List<PropertyTween> properties = new List<PropertyTween>();
		readonly bool from;
		bool started;

		public int loops { get; set; }

		internal Tweener(object target, float duration, TweenParms parms, bool from)
		{
			this.target = target;
			this.duration = duration;
			this.parms = parms;
			this.from = from;
			loops = parms.loops;
			foreach (var prop in parms.props)
			{
				var property = new PropertyTween { member = FindMember(target.GetType(), prop.name), relative = prop.relative };
				property.type = property.member is PropertyInfo ? ((PropertyInfo)property.member).PropertyType : ((FieldInfo)property.member).FieldType;
				property.value = ToType(prop.value, property.type);
				properties.Add(property);
				if (from)
				{
					property.end = GetValue(property);
					property.start = property.relative ? Sum(property.end, property.value) : property.value;
					SetValue(property, property.start);
				}
			}
		}

		internal override bool Has(object target)
		{
			return this.target == target;
		}

		internal override bool HasId(string id)
		{
			return parms.id == id;
		}

		internal override void GoTo(float time)
		{
			elapsed = time;
			if (killed || complete)
			{
				return;
			}
			if (target is UnityEngine.Object && (UnityEngine.Object)target == null)
			{
				// The target was destroyed: the tween ends without its callbacks.
				Kill();
				return;
			}
			float t = time - parms.delay;
			if (t < 0f)
			{
				return;
			}
			Start();
			int total = loops < 0 ? int.MaxValue : Math.Max(1, loops);
			bool done = duration <= 0f || t >= duration * total;
			if (done)
			{
				Apply(FinalPosition(total));
			}
			else
			{
				int loop = (int)(t / duration);
				float position = (t - loop * duration) / duration;
				Apply(parms.loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - position : position);
			}
			if (parms.onUpdate != null)
			{
				parms.onUpdate(new TweenEvent(parms.onUpdateParms));
			}
			if (done)
			{
				Finish();
			}
		}

		/// <summary>Jumps to the end value and fires OnComplete; a tween that loops for ever has no end.</summary>
		public override void Complete()
		{
			if (killed || complete || loops < 0)
			{
				return;
			}
			Start();
			Apply(FinalPosition(Math.Max(1, loops)));
			Finish();
		}

		float FinalPosition(int total)
		{
			return parms.loopType == LoopType.Yoyo && total % 2 == 0 ? 0f : 1f;
		}

		void Start()
		{
			if (started)
			{
				return;
			}
			started = true;
			if (!from)
			{
				foreach (var property in properties)
				{
					property.start = GetValue(property);
					property.end = property.relative ? Sum(property.start, property.value) : property.value;
				}
			}
			if (parms.onStart != null)
			{
				parms.onStart();
			}
			if (parms.onStartWithParms != null)
			{
				parms.onStartWithParms(new TweenEvent(parms.onStartParms));
			}
		}

		void Finish()
		{
			complete = true;
			HOTween.Remove(this);
			if (parms.onComplete != null)
			{
				parms.onComplete();
			}
			if (parms.onCompleteWithParms != null)
			{
				parms.onCompleteWithParms(new TweenEvent(parms.onCompleteParms));
			}
		}

		void Apply(float position)
		{
			float f = Ease(parms.easeType, position);
			foreach (var property in properties)
			{
				SetValue(property, Lerp(property.start, property.end, f));
			}
		}

		object GetValue(PropertyTween property)
		{
			var info = property.member as PropertyInfo;
			return info != null ? info.GetValue(target, null) : ((FieldInfo)property.member).GetValue(target);
		}

		void SetValue(PropertyTween property, object value)
		{
			var info = property.member as PropertyInfo;
			if (info != null)
			{
				info.SetValue(target, value, null);
			}
			else
			{
				((FieldInfo)property.member).SetValue(target, value);
			}
		}

		static MemberInfo FindMember(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = type; t != null; t = t.BaseType)
			{
				MemberInfo member = t.GetProperty(name, flags);
				if (member != null || (member = t.GetField(name, flags)) != null)
				{
					return member;
				}
			}
			throw new ArgumentException("HOTween: " + type.Name + " has no property or field named " + name);
		}

		static object ToType(object value, Type type)
		{
			if (value != null && value.GetType() != type && value is IConvertible && type.IsPrimitive)
			{
				return Convert.ChangeType(value, type);
			}
			return value;
		}

		static object Sum(object a, object b)
		{
			if (a is float) return (float)a + (float)b;
			if (a is double) return (double)a + (double)b;
			if (a is int) return (int)a + (int)b;
			if (a is Vector2) return (Vector2)a + (Vector2)b;
			if (a is Vector3) return (Vector3)a + (Vector3)b;
			if (a is Vector4) return (Vector4)a + (Vector4)b;
			if (a is Color) return (Color)a + (Color)b;
			// A relative value of any other type is taken as the end value itself, not added to
			// the start.
			return b;
		}

		/// <summary>
		/// Only numbers, vectors and colours are interpolated here; any other type, such as
		/// Quaternion or Rect, holds its start until f reaches 1 and then jumps to the end, whereas
		/// HOTween has plugs that tween Quaternion, Rect and string values.
		/// </summary>
		static object Lerp(object a, object b, float f)
		{
			if (a is float) return (float)a + ((float)b - (float)a) * f;
			if (a is double) return (double)a + ((double)b - (double)a) * f;
			if (a is int) return (int)Math.Round((int)a + ((int)b - (int)a) * (double)f);
			if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * f;
			if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * f;
			if (a is Vector4) return (Vector4)a + ((Vector4)b - (Vector4)a) * f;
			if (a is Color) return (Color)a + ((Color)b - (Color)a) * f;
			return f >= 1f ? b : a;
		}

		static float Ease(EaseType ease, float t)
		{
			const double back = 1.70158;
			double u = 1.0 - t;
			switch (ease)
			{
				case EaseType.EaseInQuad: return t * t;
				case EaseType.EaseOutQuad: return (float)(1 - u * u);
				case EaseType.EaseOutCubic: return (float)(1 - u * u * u);
				case EaseType.EaseInQuart: return t * t * t * t;
				case EaseType.EaseOutQuart: return (float)(1 - u * u * u * u);
				case EaseType.EaseInOutQuart: return t < 0.5f ? 8 * t * t * t * t : (float)(1 - 8 * u * u * u * u);
				case EaseType.EaseInExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
				case EaseType.EaseOutExpo: return t >= 1f ? 1f : (float)(1 - Math.Pow(2, -10 * t));
				case EaseType.EaseOutCirc: return (float)Math.Sqrt(1 - u * u);
				case EaseType.EaseOutSine: return (float)Math.Sin(t * Math.PI / 2);
				case EaseType.EaseInOutSine: return (float)(0.5 - Math.Cos(t * Math.PI) / 2);
				case EaseType.EaseInBack: return (float)(t * t * ((back + 1) * t - back));
				case EaseType.EaseOutBack: return (float)(1 - u * u * ((back + 1) * u - back));
				case EaseType.EaseOutElastic:
					return t <= 0f || t >= 1f ? t : (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * 2 * Math.PI / 3) + 1);
				default: return t;
			}
		}
	}

	/// <summary>Tweens inserted at given times, played together once Play is called.</summary>
	public class Sequence : TweenComponent
	{
		readonly List<KeyValuePair<float, Tweener>> items = new List<KeyValuePair<float, Tweener>>();

		public void Insert(float time, Tweener tweener)
		{
			HOTween.Remove(tweener);
			tweener.sequence = this;
			items.Add(new KeyValuePair<float, Tweener>(time, tweener));
		}

		internal override bool Has(object target)
		{
			return items.Exists(item => item.Value.Has(target));
		}

		internal override bool HasId(string id)
		{
			// A sequence has no id here, so HOTween.Pause(id) never matches one, while HOTween's
			// sequences can take an id from their SequenceParms.
			return false;
		}

		internal override void GoTo(float time)
		{
			elapsed = time;
			foreach (var item in items.ToArray())
			{
				if (time >= item.Key)
				{
					item.Value.GoTo(time - item.Key);
				}
			}
			if (items.TrueForAll(item => item.Value.killed || item.Value.complete))
			{
				complete = true;
				HOTween.Remove(this);
			}
		}

		public override void Kill()
		{
			base.Kill();
			foreach (var item in items)
			{
				item.Value.Kill();
			}
		}

		public override void Complete()
		{
			foreach (var item in items)
			{
				item.Value.Complete();
			}
			complete = true;
			HOTween.Remove(this);
		}
	}

	public class TweenParms
	{
		internal struct PropertyEnd
		{
			public string name;
			public object value;
			public bool relative;
		}

		internal readonly List<PropertyEnd> props = new List<PropertyEnd>();
		internal EaseType easeType = EaseType.EaseOutQuad;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType;
		internal string id;
		internal Action onStart;
		internal Action<TweenEvent> onStartWithParms;
		internal object[] onStartParms;
		internal Action<TweenEvent> onUpdate;
		internal object[] onUpdateParms;
		internal Action onComplete;
		internal Action<TweenEvent> onCompleteWithParms;
		internal object[] onCompleteParms;

		public TweenParms Prop(string propertyName, object endValue)
		{
			return Prop(propertyName, endValue, false);
		}

		public TweenParms Prop(string propertyName, object endValue, bool isRelative)
		{
			props.Add(new PropertyEnd { name = propertyName, value = endValue, relative = isRelative });
			return this;
		}

		public TweenParms Ease(EaseType easeType)
		{
			this.easeType = easeType;
			return this;
		}

		public TweenParms Delay(float delay)
		{
			this.delay = delay;
			return this;
		}

		/// <summary>Plays loops times (-1: for ever); Yoyo goes back and forth.</summary>
		public TweenParms Loops(int loops, LoopType loopType)
		{
			this.loops = loops;
			this.loopType = loopType;
			return this;
		}

		public TweenParms Id(string id)
		{
			this.id = id;
			return this;
		}

		/// <summary>
		/// Takes plain Action delegates here, while HOTween's TweenParms takes its own
		/// TweenDelegate callback types.
		/// </summary>
		public TweenParms OnStart(Action function)
		{
			onStart = function;
			return this;
		}

		public TweenParms OnStart(Action<TweenEvent> function, params object[] parms)
		{
			onStartWithParms = function;
			onStartParms = parms;
			return this;
		}

		/// <summary>
		/// Only the form with parameters exists here, while HOTween also takes a parameterless
		/// OnUpdate callback.
		/// </summary>
		public TweenParms OnUpdate(Action<TweenEvent> function, params object[] parms)
		{
			onUpdate = function;
			onUpdateParms = parms;
			return this;
		}

		public TweenParms OnComplete(Action function)
		{
			onComplete = function;
			return this;
		}

		public TweenParms OnComplete(Action<TweenEvent> function, params object[] parms)
		{
			onCompleteWithParms = function;
			onCompleteParms = parms;
			return this;
		}
	}
}
