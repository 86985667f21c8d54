// Stands in for the Unity engine's uGUI (UnityEngine.UI), EventSystems and Events, and RectTransform/Canvas:
// plain holders that keep the values set; nothing is drawn. A tap's OnClick message reaches a Button (its onClick)
// and a Toggle (turned on, its onValueChanged); an event calls its listeners, then the calls set in the prefab.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Both setters (offsetMin and offsetMax) ignore the value here. Unity moves
		/// anchoredPosition and changes sizeDelta to match.
		/// </summary>
		public Vector2 offsetMin { get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); } set { } }
		public Vector2 offsetMax { get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); } set { } }
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
			corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
			corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}
	}

	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public float planeDistance { get; set; } = 100f;
		public float scaleFactor { get; set; } = 1f;
		public bool overrideSorting { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		Color color = Color.white;
		public void SetColor(Color c) { color = c; }
		public Color GetColor() { return color; }
		public void SetAlpha(float a) { color.a = a; }
		public float GetAlpha() { return color.a; }
		public bool cull { get; set; }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		[SerializeField] List<PersistentCall> m_Calls = new List<PersistentCall>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke()
		{
			foreach (UnityAction a in listeners.ToArray()) a();
			foreach (PersistentCall call in m_Calls) call.Invoke();
		}
	}

	/// <summary>A call set in the prefab: the target behaviour's method, given the argument its one parameter takes.</summary>
	[Serializable]
	public class PersistentCall
	{
		public MonoBehaviour target;
		public string methodName;
		public Object objectArgument;
		public int intArgument;
		public bool boolArgument;
		public string stringArgument;

		internal void Invoke()
		{
			if (target == null || !target.isActiveAndEnabled) return;
			foreach (var m in target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				var ps = m.GetParameters();
				if (m.Name != methodName || ps.Length > 1) continue;
				Type p = ps.Length == 0 ? null : ps[0].ParameterType;
				object arg = p == null ? null : p == typeof(int) ? intArgument : p == typeof(bool) ? boolArgument : p == typeof(string) ? stringArgument : (object)objectArgument;
				if (m.Invoke(target, p == null ? null : new[] { arg }) is System.Collections.IEnumerator routine) target.StartCoroutine(routine);
				return;
			}
		}
	}

}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

	public class UIBehaviour : MonoBehaviour { }

	public class PointerEventData
	{
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public int pointerId { get; set; }
		public int clickCount { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerEnter { get; set; }
	}

}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public virtual Material material { get; set; }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetNativeSize() { }
		/// <summary>
		/// Both cross-fades set the colour at once and ignore duration and ignoreTimeScale. Unity
		/// tweens the CanvasRenderer's colour over time and leaves color as it was.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Color c = color; c.a = alpha; color = c; }
		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { color = targetColor; }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public bool supportRichText { get; set; } = true;
		public float lineSpacing { get; set; } = 1f;
		public bool resizeTextForBestFit { get; set; }
		/// <summary>
		/// This is an estimate from the character count, not Unity's measured glyph width. "Hi" at
		/// size 14 gives 2 × 14 × 0.6 = 16.8.
		/// </summary>
		public float preferredWidth { get { return (text ?? "").Length * fontSize * 0.6f; } }
		public float preferredHeight { get { return ((text ?? "").Split('\n').Length) * fontSize * lineSpacing; } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public UnityEvent onClick { get; set; } = new UnityEvent();
		void OnClick() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
	}

	public class Toggle : Selectable
	{
		bool on;
		public UnityEvent onValueChanged { get; set; } = new UnityEvent();
		/// <summary>
		/// The event fires only when the toggle turns on. Turning it off fires nothing, unlike
		/// Unity, whose onValueChanged passes the new bool on every change.
		/// </summary>
		public bool isOn { get { return on; } set { if (on == value) return; on = value; if (on) onValueChanged.Invoke(); } }
		void OnClick() { if (interactable && isActiveAndEnabled) isOn = true; }
	}

	public class GraphicRaycaster : UIBehaviour
	{
		public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
		public BlockingObjects blockingObjects { get; set; }
		public bool ignoreReversedGraphics { get; set; } = true;
	}
}
