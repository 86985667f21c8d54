// Stand-in for the Xffect particle-effect plug-in (namespace Xft): effects and their layers are plain
// engine components with the fields the game sets (nothing is drawn); an effect plays for its LifeTime
// (seconds, from its prefab; below 0 it loops) and then ends: destroyed when AutoDestroy, else made
// inactive. XffectCache keeps effect instances by name and hands out a free one, as the game's
// XffectCacheEx builds on.
using System.Collections.Generic;
using UnityEngine;

namespace Xft
{
	public class XffectComponent : MonoBehaviour
	{
		public float Scale = 1f;
		public float MaxFps = 60f;
		public bool AutoDestroy;
		public float LifeTime = -1f;
		public Camera MyCamera;
		float played;
		public List<EffectLayer> EffectLayerList = new List<EffectLayer>();

		/// <summary>Gathers the effect's layers from its children.</summary>
		public void Initialize()
		{
			EffectLayerList = new List<EffectLayer>(GetComponentsInChildren<EffectLayer>(true));
		}

		public void Active()
		{
			gameObject.SetActive(true);
		}

		public void Reset()
		{
			played = 0f;
		}

		void OnEnable()
		{
			played = 0f;
		}

		void Update()
		{
			played += Time.deltaTime;
			if (LifeTime < 0f || played < LifeTime)
			{
				return;
			}
			if (AutoDestroy)
			{
				Destroy(gameObject);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public static void SetActive(GameObject obj, bool active)
		{
			obj.SetActive(active);
		}
	}

	public class EffectLayer : MonoBehaviour
	{
		public Color Color1 = Color.white;
		public Material Material;
	}

	/// <summary>Hides an effect layer's particles at their end (nothing is drawn here).</summary>
	public class XffectHideMesh : MonoBehaviour
	{
		public EffectLayer el;
		public float frame;
	}

	/// <summary>Effect instances by name: the XffectComponents found under the cache at Init.</summary>
	public class XffectCache : MonoBehaviour
	{
		protected Dictionary<string, List<XffectComponent>> EffectDic = new Dictionary<string, List<XffectComponent>>();

		public virtual void Init()
		{
			foreach (var effect in GetComponentsInChildren<XffectComponent>(true))
			{
				if (effect.gameObject == gameObject)
				{
					continue;
				}
				if (!EffectDic.ContainsKey(effect.name))
				{
					EffectDic[effect.name] = new List<XffectComponent>();
				}
				EffectDic[effect.name].Add(effect);
				effect.Initialize();
			}
		}

		public virtual bool ContainsEffect(string name)
		{
			return EffectDic.ContainsKey(name);
		}

		public virtual Transform FindXffect(string name)
		{
			List<XffectComponent> list;
			if (EffectDic.TryGetValue(name, out list))
			{
				var effect = list.Find(e => e != null);
				if (effect != null)
				{
					return effect.transform;
				}
			}
			return null;
		}

		/// <summary>Starts a free (inactive) instance of the named effect, making one when all are busy.</summary>
		public XffectComponent ReleaseEffect(string name)
		{
			List<XffectComponent> list;
			if (!EffectDic.TryGetValue(name, out list))
			{
				return null;
			}
			var effect = list.Find(e => e != null && !e.gameObject.activeSelf);
			if (effect == null)
			{
				var template = list.Find(e => e != null);
				if (template == null)
				{
					return null;
				}
				effect = Instantiate(template.gameObject).GetComponent<XffectComponent>();
				effect.name = template.name;
				effect.transform.parent = transform;
				list.Add(effect);
			}
			effect.Initialize();
			effect.Active();
			return effect;
		}

		public virtual void StopEffect(string name)
		{
			List<XffectComponent> list;
			if (EffectDic.TryGetValue(name, out list))
			{
				foreach (var effect in list)
				{
					if (effect != null)
					{
						effect.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>A weapon trail between two points: the base that the game's XTrail_StopSmoothly extends.</summary>
	public class XWeaponTrail : MonoBehaviour
	{
		public class Element
		{
			public Vector3 PointStart;
			public Vector3 PointEnd;

			public Vector3 Pos
			{
				get { return (PointStart + PointEnd) / 2f; }
			}
		}

		public Transform PointStart;
		public Transform PointEnd;

		protected float mTrailWidth;
		protected float mFadeT = 1f;
		protected bool mInited;
		protected GameObject mMeshObj;
		protected List<Element> mSnapshotList = new List<Element>();
		protected Spline mSpline = new Spline();

		/// <summary>Makes the trail's mesh object (shown by nothing here).</summary>
		public void Init()
		{
			if (mInited)
			{
				return;
			}
			mMeshObj = new GameObject("_XWeaponTrailMesh: " + gameObject.name);
			mInited = true;
		}
	}

	public class Spline
	{
		public List<SplineControlPoint> ControlPoints = new List<SplineControlPoint>();
	}

	public class SplineControlPoint
	{
		public Vector3 Position;
		public Vector3 Normal;
	}
}
