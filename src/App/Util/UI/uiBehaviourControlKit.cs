/*
 * Animates a UI element's anchored position, size, rotation, scale, RGB tint and alpha whenever
 * its active state flips, and passes colour down through its hierarchy. When the state flips, In
 * or Out runs. For each enabled channel it kills that channel's tween and starts a HOTween tween
 * that drives the single public float prop to 1. Each frame the tween's progress is sent by
 * SendMessage to that channel's update method. Tint changes multiply baseColor by color and push
 * the result to this object's renderer and to descendant renderers; nested kits receive it as
 * their baseColor instead. Disabling or destroying the component kills its tweens and snaps every
 * enabled Out channel to its end pose.
 */
using System;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using System.Collections.Generic;

namespace App.Util.UI
{
    [RequireComponent(typeof(CanvasRenderer)), RequireComponent(typeof(RectTransform))]
    public class uiBehaviourControlKit : MonoBehaviour
    {
        /// <summary>
        /// Per-channel tween options shared by every channel type; each channel keeps one instance
        /// for In and a separate one for Out.
        /// </summary>
        [Serializable]
        public class ValueToSetting
        {
            [SerializeField] private bool m_Enabled;
            /// <summary>
            /// Maps tween progress (0..1) to the interpolation rate used by the update methods; the
            /// default linear curve leaves progress unchanged.
            /// </summary>
            [SerializeField] private AnimationCurve m_Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            [SerializeField] private EaseType m_Ease;
            [SerializeField] private LoopType m_Loop;
            /// <summary>
            /// Delay and time are in seconds; time is the full 0-to-1 duration, and valueRateTime
            /// can shorten it.
            /// </summary>
            [SerializeField] private float m_Delay = 0f;
            [SerializeField] private float m_Time = 1f;
            /// <summary>
            /// When set, the tween starts from this channel's last recorded progress instead of 0
            /// (In) or 1 (Out), so reversing a half-played animation continues from where it
            /// stopped.
            /// </summary>
            [SerializeField] private bool m_InitValueNow;
            /// <summary>
            /// When set, the duration is scaled by the distance left to travel; see ValueTo.
            /// </summary>
            [SerializeField] private bool m_ValueRateTime;
            /// <summary>
            /// When set, In or Out overwrites from with the element's current state just before
            /// tweening; the overwrite persists in the setting.
            /// </summary>
            [SerializeField] private bool m_InitFromNow;
            /// <summary>
            /// Invoked from the tween's OnStart (after any delay) and OnComplete callbacks.
            /// </summary>
            [SerializeField] public UnityEvent onStartEvent;
            [SerializeField] public UnityEvent onCompleteEvent;
            public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
            public AnimationCurve curve { get { return m_Curve; } set { m_Curve = value; } }
            public EaseType ease { get { return m_Ease; } set { m_Ease = value; } }
            public LoopType loop { get { return m_Loop; } set { m_Loop = value; } }
            public float delay { get { return m_Delay; } set { m_Delay = value; } }
            public float time { get { return m_Time; } set { m_Time = value; } }
            public bool initValueNow { get { return m_InitValueNow; } set { m_InitValueNow = value; } }
            public bool valueRateTime { get { return m_ValueRateTime; } set { m_ValueRateTime = value; } }
            public bool initFromNow { get { return m_InitFromNow; } set { m_InitFromNow = value; } }
        }
        [Serializable]
        public class MoveSetting : ValueToSetting
        {
            [SerializeField] private Vector2 m_From = Vector2.zero;
            [SerializeField] private Vector2 m_To = Vector2.zero;
            public Vector2 from { get { return m_From; } set { m_From = value; } }
            public Vector2 to { get { return m_To; } set { m_To = value; } }
        }
        [Serializable]
        public class SizeSetting : ValueToSetting
        {
            [SerializeField] private Vector2 m_From = Vector2.zero;
            [SerializeField] private Vector2 m_To = Vector2.zero;
            public Vector2 from { get { return m_From; } set { m_From = value; } }
            public Vector2 to { get { return m_To; } set { m_To = value; } }
        }
        [Serializable] 
        public class RotationSetting : ValueToSetting 
        {
            [SerializeField] private Vector3 m_From = Vector3.zero;
            [SerializeField] private Vector3 m_To = Vector3.zero;
            public Vector3 from { get { return m_From; } set { m_From = value; } }
            public Vector3 to { get { return m_To; } set { m_To = value; } }
        }
        [Serializable] 
        public class ScaleSetting : ValueToSetting 
        {
            [SerializeField] private Vector3 m_From = Vector3.one;
            [SerializeField] private Vector3 m_To = Vector3.one;
            public Vector3 from { get { return m_From; } set { m_From = value; } }
            public Vector3 to { get { return m_To; } set { m_To = value; } }
        }
        [Serializable] 
        public class ColorSetting : ValueToSetting 
        {
            [SerializeField] private Color m_From = Color.white;
            [SerializeField] private Color m_To = Color.white;
            public Color from { get { return m_From; } set { m_From = value; } }
            public Color to { get { return m_To; } set { m_To = value; } }
        }
        [Serializable] 
        public class FadeSetting : ValueToSetting 
        {
            /// <summary>
            /// Alpha endpoints; the property setters clamp to 0..1, while the Range attribute
            /// limits only the inspector.
            /// </summary>
            [SerializeField, Range(0f, 1f)] private float m_From = 1f;
            [SerializeField, Range(0f, 1f)] private float m_To = 1f;
            public float from { get { return m_From; } set { m_From = Mathf.Clamp01(value); } }
            public float to { get { return m_To; } set { m_To = Mathf.Clamp01(value); } }
        }
        /// <summary>
        /// Cached string form of the GameObject's instance ID, used as the prefix of every tween
        /// id, giving ids such as "&lt;id&gt;Move" that are unique per object and channel.
        /// </summary>
        private string m_GameObjectId;
        public string gameObjectId
        {
            get { return m_GameObjectId ?? (m_GameObjectId = gameObject.GetInstanceID().ToString()); }
        }
        private RectTransform m_RectTransform;
        public RectTransform rectTransform
        {
            get { return m_RectTransform ?? (m_RectTransform = GetComponent<RectTransform>()); }
        }
        private CanvasRenderer m_CanvasRenderer;
        public CanvasRenderer canvasRenderer
        {
            get { return m_CanvasRenderer ?? (m_CanvasRenderer = GetComponent<CanvasRenderer>()); }
        }
        /// <summary>
        /// Descendant renderers and nested kits, collected on first access and then cached;
        /// children added or removed later are not reflected.
        /// </summary>
        private CanvasRenderer[] m_CanvasRendererChilds;
        public CanvasRenderer[] canvasRendererChilds
        {
            get
            {
                GetComponentsInChildrenColor();
                return m_CanvasRendererChilds;
            }
        }
        private uiBehaviourControlKit[] m_UiBehaviourControlKitChilds;
        public uiBehaviourControlKit[] uiBehaviourControlKitChilds
        {
            get
            {
                GetComponentsInChildrenColor();
                return m_UiBehaviourControlKitChilds;
            }
        }
        /// <summary>
        /// Rebuilds both child arrays together if either one is still null, so the two always come
        /// from the same hierarchy walk.
        /// </summary>
        private void GetComponentsInChildrenColor()
        {
            if (m_CanvasRendererChilds == null || m_UiBehaviourControlKitChilds == null)
            {
                List<CanvasRenderer> canvasRenderers = new List<CanvasRenderer>();
                List<uiBehaviourControlKit> uiBehaviourControlKits = new List<uiBehaviourControlKit>();
                SetListComponentsInChildrenColor(transform, canvasRenderers, uiBehaviourControlKits);
                m_CanvasRendererChilds = canvasRenderers.ToArray();
                m_UiBehaviourControlKitChilds = uiBehaviourControlKits.ToArray();
            }
        }
        /// <summary>
        /// Depth-first walk. A child that carries its own kit is recorded, but its subtree is not
        /// entered, because that kit handles its own descendants. Otherwise the child's
        /// CanvasRenderer, if any, is recorded and the walk descends. Example: A(kit) → B(renderer)
        /// → C(kit) → D(renderer) gives A the renderers [B] and the kits [C]; D is left to C.
        /// </summary>
        private void SetListComponentsInChildrenColor(Transform transform, List<CanvasRenderer> canvasRenderers, List<uiBehaviourControlKit> uiBehaviourControlKits)
        {
            if (transform == null || canvasRenderers == null || uiBehaviourControlKits == null)
            {
                return;
            }
            for (var _i = 0; _i < transform.childCount; _i++)
            {
                var child = transform.GetChild(_i);
                if (child == null)
                {
                    continue;
                }
                var uiBehaviourControlKit = child.GetComponent<uiBehaviourControlKit>();
                if (uiBehaviourControlKit != null)
                {
                    uiBehaviourControlKits.Add(uiBehaviourControlKit);
                }
                else
                {
                    var canvasRenderer = child.GetComponent<CanvasRenderer>();
                    if (canvasRenderer != null)
                    {
                        canvasRenderers.Add(canvasRenderer);
                    }
                    SetListComponentsInChildrenColor(child, canvasRenderers, uiBehaviourControlKits);
                }
            }
        }
        /// <summary>
        /// When true and a Graphic is present, the tint is written to Graphic.color; otherwise it
        /// is set directly on this object's CanvasRenderer.
        /// </summary>
        [SerializeField] private bool m_UseGraphicColor;
        public bool useGraphicColor { get { return m_UseGraphicColor; } set { m_UseGraphicColor = value; } }
        private Graphic m_Graphic;
        public Graphic graphic
        {
            get { return m_Graphic ?? (m_Graphic = GetComponent<Graphic>()); }
        }
        /// <summary>
        /// Tint inherited from an enclosing kit through SetColor; changing it re-applies the
        /// combined colour, and assigning an equal value does nothing.
        /// </summary>
        private Color m_BaseColor = Color.white;
        public Color baseColor
        {
            get { return m_BaseColor; }
            set 
            { 
                if (m_BaseColor != value)
                {
                    m_BaseColor = value;
                    SetColor();
                }
            }
        }
        /// <summary>
        /// This kit's own tint; the Color and Fade channels write it every frame, each keeping the
        /// components the other owns.
        /// </summary>
        private Color m_Color = Color.white;
        public Color color
        {
            get { return m_Color; }
            set 
            { 
                if (m_Color != value)
                {
                    m_Color = value;
                    SetColor();
                }
            }
        }
        /// <summary>
        /// Applies the product of baseColor and color to this object, then to every collected
        /// descendant renderer, then hands it to nested kits as their baseColor. Tints therefore
        /// compound down the hierarchy: a parent at alpha 0.5 over a child whose own color is alpha
        /// 0.5 gives the child's renderers alpha 0.25.
        /// </summary>
        private void SetColor()
        {
            // Componentwise multiply: baseColor (1,1,1,1) times color (1,0.5,0.5,0.5) gives
            // (1,0.5,0.5,0.5).
            var color = baseColor * this.color;
            if (useGraphicColor && graphic != null)
            {
                graphic.color = color;
            }
            else
            {
                canvasRenderer.SetColor(color);
            }
            var canvasRenderers = canvasRendererChilds;
            for (var i = 0;i < canvasRenderers.Length;i++)
            {
                canvasRenderers[i].SetColor(color);
            }
            // Assigning baseColor on a nested kit runs that kit's own SetColor, which continues
            // the cascade into its subtree.
            var uiBehaviourControlKits = uiBehaviourControlKitChilds;
            for (var i = 0;i < uiBehaviourControlKits.Length;i++)
            {
                uiBehaviourControlKits[i].baseColor = color;
            }
        }
        /// <summary>
        /// Requested state, serialized so it can be set in the inspector; the setter triggers Scan
        /// when the value changes.
        /// </summary>
        [SerializeField] private bool m_Active;
        /// <summary>
        /// State whose In or Out animation was last started; Stop clears it, so a later OnEnable
        /// with active still true plays In again.
        /// </summary>
        private bool activeSelf;
        public bool active
        {
            get { return m_Active; }
            set
            {
                if (m_Active != value)
                {
                    m_Active = value;
                    Scan();
                }
            }
        }
        /// <summary>
        /// Group 0 acts as a wildcard on both sides of the group-filtered SetActive.
        /// </summary>
        public static readonly int groupAny = 0;
        [SerializeField] private int m_Group = groupAny;
        public int group { get { return m_Group; } set { m_Group = value; } }
        /// <summary>
        /// None plays neither direction, In only the In animations, Out only the Out animations,
        /// and InOut both; SetOutTo follows the same rule as Out.
        /// </summary>
        public enum ActionType { None, In, InOut, Out }
        [SerializeField] private ActionType m_ActionType = ActionType.InOut;
        public ActionType actionType { get { return m_ActionType; } set { m_ActionType = value; } }
        private RectTransform m_RectTransformParent;
        /// <summary>
        /// Parent's RectTransform, looked up once; needs the object to have a parent.
        /// </summary>
        private RectTransform rectTransformParent
        {
            get { return m_RectTransformParent ?? (m_RectTransformParent = rectTransform.parent.GetComponent<RectTransform>()); }
        }
        /// <summary>
        /// Part of the element's size that comes from its anchors: parent size times anchor span.
        /// Example: a parent of 800x600 with anchors (0,0) to (0.5,1) gives (400,600).
        /// </summary>
        private Vector2 rectTransformSizeBase
        {
            get 
            {
                var size = rectTransformParent.rect.size;
                var anchor = rectTransform.anchorMax - rectTransform.anchorMin;
                return new Vector2(size.x * anchor.x, size.y * anchor.y);
            }
        }
        /// <summary>
        /// Effective size, which is sizeDelta plus the anchor-derived base. With the base above and
        /// a sizeDelta of (-20,0), the size is (380,600). The setter solves back for sizeDelta, so
        /// the Size channel can tween absolute sizes whatever the anchors.
        /// </summary>
        public Vector2 rectTransformSize
        {
            get { return rectTransform.sizeDelta + rectTransformSizeBase; }
            set { rectTransform.sizeDelta = value - rectTransformSizeBase; }
        }
        /// <summary>
        /// Channel names, used as suffixes in tween ids, so In and Out of the same channel collide
        /// on purpose while different channels do not.
        /// </summary>
        private static readonly string moveName = "Move";
        [SerializeField] private MoveSetting m_MoveIn = new MoveSetting();
        [SerializeField] private MoveSetting m_MoveOut = new MoveSetting();
        public MoveSetting moveIn { get { return m_MoveIn ?? (m_MoveIn = new MoveSetting()); } }
        public MoveSetting moveOut { get { return m_MoveOut ?? (m_MoveOut = new MoveSetting()); } }
        private static readonly string sizeName = "Size";
        [SerializeField] private SizeSetting m_SizeIn = new SizeSetting();
        [SerializeField] private SizeSetting m_SizeOut = new SizeSetting();
        public SizeSetting sizeIn { get { return m_SizeIn ?? (m_SizeIn = new SizeSetting()); } }
        public SizeSetting sizeOut { get { return m_SizeOut ?? (m_SizeOut = new SizeSetting()); } }
        private static readonly string rotationName = "Rotation";
        [SerializeField] private RotationSetting m_RotationIn = new RotationSetting();
        [SerializeField] private RotationSetting m_RotationOut = new RotationSetting();
        public RotationSetting rotationIn { get { return m_RotationIn ?? (m_RotationIn = new RotationSetting()); } }
        public RotationSetting rotationOut { get { return m_RotationOut ?? (m_RotationOut = new RotationSetting()); } }
        private static readonly string scaleName = "Scale";
        [SerializeField] private ScaleSetting m_ScaleIn = new ScaleSetting();
        [SerializeField] private ScaleSetting m_ScaleOut = new ScaleSetting();
        public ScaleSetting scaleIn { get { return m_ScaleIn ?? (m_ScaleIn = new ScaleSetting()); } }
        public ScaleSetting scaleOut { get { return m_ScaleOut ?? (m_ScaleOut = new ScaleSetting()); } }
        private static readonly string colorName = "Color";
        [SerializeField] private ColorSetting m_ColorIn = new ColorSetting();
        [SerializeField] private ColorSetting m_ColorOut = new ColorSetting();
        public ColorSetting colorIn { get { return m_ColorIn ?? (m_ColorIn = new ColorSetting()); } }
        public ColorSetting colorOut { get { return m_ColorOut ?? (m_ColorOut = new ColorSetting()); } }
        private static readonly string fadeName = "Fade";
        [SerializeField] private FadeSetting m_FadeIn = new FadeSetting();
        [SerializeField] private FadeSetting m_FadeOut = new FadeSetting();
        public FadeSetting fadeIn { get { return m_FadeIn ?? (m_FadeIn = new FadeSetting()); } }
        public FadeSetting fadeOut { get { return m_FadeOut ?? (m_FadeOut = new FadeSetting()); } }
        /// <summary>
        /// Progress runs from startValue (0, Out's end) to endValue (1, In's end).
        /// </summary>
        private static readonly float startValue = 0f;
        static readonly float endValue = 1f;
        /// <summary>
        /// Tween target that HOTween animates by the field name "prop", so it must stay a public
        /// float with this name; all running channels share it.
        /// </summary>
        [HideInInspector] public float prop = startValue;
        /// <summary>
        /// Last progress reported to each channel's update method, read back by initValueNow.
        /// </summary>
        private float moveValue = startValue;
        private float sizeValue = startValue;
        private float rotationValue = startValue;
        private float scaleValue = startValue;
        private float colorValue = startValue;
        private float fadeValue = startValue;
        /// <summary>
        /// Replays In after re-enabling if active is still set, because OnDisable's Stop cleared
        /// activeSelf.
        /// </summary>
        private void OnEnable()
        {
            Scan();
        }
        /// <summary>
        /// Kills all tweens on this component and snaps enabled Out channels to their end pose.
        /// </summary>
        private void OnDisable()
        {
            Stop();
        }
        private void OnDestroy()
        {
            Stop();
        }
        /// <summary>
        /// Brings the played state in line with the requested active flag; does nothing when they
        /// already match.
        /// </summary>
        private void Scan()
        {
            if (active != activeSelf)
            {
                SetActive(active);
            }
        }
        /// <summary>
        /// Compares against activeSelf, the last played state, rather than the serialized flag.
        /// Assigning active here keeps the serialized flag in step with the call.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value != activeSelf)
            {
                active = value;
                activeSelf = value;
                if (activeSelf)
                {
                    In();
                }
                else
                {
                    Out();
                }
            }
        }
        /// <summary>
        /// Applies the state to this kit if the group matches, then always recurses into nested
        /// kits, so a non-matching kit does not block its descendants. Example: with setGroup 2,
        /// kits in group 0 or 2 switch, and kits in group 3 do not but still pass the call down.
        /// </summary>
        public void SetActive(bool value, int setGroup)
        {
            var side = false;
            if (setGroup == uiBehaviourControlKit.groupAny) { side = true; }
            else if (group == uiBehaviourControlKit.groupAny) { side = true; }
            else if (group == setGroup) { side = true; }
            if (side)
            {
                SetActive(value);
            }
            var uiBehaviourControlKits = uiBehaviourControlKitChilds;
            for (var i = 0;i < uiBehaviourControlKits.Length;i++)
            {
                uiBehaviourControlKits[i].SetActive(value, setGroup);
            }
        }
        /// <summary>
        /// Starts the In tween of every enabled channel, with progress running from 0 (or the last
        /// progress) to 1. Each channel's tween runs on its own.
        /// </summary>
        private void In()
        {
            switch (actionType)
            {
                case ActionType.In:
                case ActionType.InOut:
                    break;
                default:
                    return;
            }
            if (moveIn.enabled)
            {
                var name = GetName(moveName);
                // In and Out of one channel share this id, so killing it removes the
                // opposite-direction tween before the new one starts.
                HOTween.Kill(name);
                // Example: after an Out tween stopped at progress 0.6, initValueNow makes the In
                // tween start at 0.6, so the element does not jump back to the In start pose.
                var from = (moveIn.initValueNow) ? moveValue : startValue;
                if (moveIn.initFromNow) { moveIn.from = rectTransform.anchoredPosition; }
                ValueTo(name, moveIn, from, endValue, "MoveInUpdate");
            }
            if (sizeIn.enabled)
            {
                var name = GetName(sizeName);
                HOTween.Kill(name);
                var from = (sizeIn.initValueNow) ? sizeValue : startValue;
                if (sizeIn.initFromNow) { sizeIn.from = rectTransformSize; }
                ValueTo(name, sizeIn, from, endValue, "SizeInUpdate");
            }
            if (rotationIn.enabled)
            {
                var name = GetName(rotationName);
                HOTween.Kill(name);
                var from = (rotationIn.initValueNow) ? rotationValue : startValue;
                if (rotationIn.initFromNow) { rotationIn.from = rectTransform.localRotation.eulerAngles; }
                ValueTo(name, rotationIn, from, endValue, "RotationInUpdate");
            }
            if (scaleIn.enabled)
            {
                var name = GetName(scaleName);
                HOTween.Kill(name);
                var from = (scaleIn.initValueNow) ? scaleValue : startValue;
                if (scaleIn.initFromNow) { scaleIn.from = rectTransform.localScale; }
                ValueTo(name, scaleIn, from, endValue, "ScaleInUpdate");
            }
            if (colorIn.enabled)
            {
                var name = GetName(colorName);
                HOTween.Kill(name);
                var from = (colorIn.initValueNow) ? colorValue : startValue;
                if (colorIn.initFromNow) { colorIn.from = new Color(color.r, color.g, color.b); }
                ValueTo(name, colorIn, from, endValue, "ColorInUpdate");
            }
            if (fadeIn.enabled)
            {
                var name = GetName(fadeName);
                HOTween.Kill(name);
                var from = (fadeIn.initValueNow) ? fadeValue : startValue;
                if (fadeIn.initFromNow) { fadeIn.from = color.a; }
                ValueTo(name, fadeIn, from, endValue, "FadeInUpdate");
            }
        }
        /// <summary>
        /// Mirror of In: progress falls from 1 (or the last progress) to 0. The Out update methods
        /// swap from and to, so progress 1 means from and progress 0 means to.
        /// </summary>
        private void Out()
        {
            switch (actionType)
            {
                case ActionType.InOut:
                case ActionType.Out:
                    break;
                default:
                    return;
            }
            if (moveOut.enabled)
            {
                var name = GetName(moveName);
                HOTween.Kill(name);
                // Resuming from the shared progress value lines up with the current pose only if
                // Out's from and to mirror In's to and from, since both directions record into the
                // same field.
                var from = (moveOut.initValueNow) ? moveValue : endValue;
                if (moveOut.initFromNow) { moveOut.from = rectTransform.anchoredPosition; }
                ValueTo(name, moveOut, from, startValue, "MoveOutUpdate");
            }
            if (sizeOut.enabled)
            {
                var name = GetName(sizeName);
                HOTween.Kill(name);
                var from = (sizeOut.initValueNow) ? sizeValue : endValue;
                if (sizeOut.initFromNow) { sizeOut.from = rectTransformSize; }
                ValueTo(name, sizeOut, from, startValue, "SizeOutUpdate");
            }
            if (rotationOut.enabled)
            {
                var name = GetName(rotationName);
                HOTween.Kill(name);
                var from = (rotationOut.initValueNow) ? rotationValue : endValue;
                if (rotationOut.initFromNow) { rotationOut.from = rectTransform.localRotation.eulerAngles; }
                ValueTo(name, rotationOut, from, startValue, "RotationOutUpdate");
            }
            if (scaleOut.enabled)
            {
                var name = GetName(scaleName);
                HOTween.Kill(name);
                var from = (scaleOut.initValueNow) ? scaleValue : endValue;
                if (scaleOut.initFromNow) { scaleOut.from = rectTransform.localScale; }
                ValueTo(name, scaleOut, from, startValue, "ScaleOutUpdate");
            }
            if (colorOut.enabled)
            {
                var name = GetName(colorName);
                HOTween.Kill(name);
                var from = (colorOut.initValueNow) ? colorValue : endValue;
                if (colorOut.initFromNow) { colorOut.from = new Color(color.r, color.g, color.b); }
                ValueTo(name, colorOut, from, startValue, "ColorOutUpdate");
            }
            if (fadeOut.enabled)
            {
                var name = GetName(fadeName);
                HOTween.Kill(name);
                var from = (fadeOut.initValueNow) ? fadeValue : endValue;
                if (fadeOut.initFromNow) { fadeOut.from = color.a; }
                ValueTo(name, fadeOut, from, startValue, "FadeOutUpdate");
            }
        }
        /// <summary>
        /// Jumps every enabled Out channel straight to progress 0, its to pose when the curve maps
        /// 0 to 0, as the default linear curve does.
        /// </summary>
        private void SetOutTo()
        {
            switch (actionType)
            {
                case ActionType.InOut:
                case ActionType.Out:
                    break;
                default:
                    return;
            }
            if (moveOut.enabled)
            {
                MoveOutUpdate(startValue);
            }
            if (sizeOut.enabled)
            {
                SizeOutUpdate(startValue);
            }
            if (rotationOut.enabled)
            {
                RotationOutUpdate(startValue);
            }
            if (scaleOut.enabled)
            {
                ScaleOutUpdate(startValue);
            }
            if (colorOut.enabled)
            {
                ColorOutUpdate(startValue);
            }
            if (fadeOut.enabled)
            {
                FadeOutUpdate(startValue);
            }
        }
        /// <summary>
        /// Used by OnDisable and OnDestroy. Clearing activeSelf first lets a later Scan replay In,
        /// and killing by target removes every channel's tween on this component.
        /// </summary>
        public void Stop()
        {
            activeSelf = false;
            SetOutTo();
            HOTween.Kill(this);
        }
        /// <summary>
        /// Builds the tween id from the object id and the channel suffix.
        /// </summary>
        private string GetName(string suffix)
        {
            return gameObjectId + suffix;
        }
        /// <summary>
        /// Starts one channel's tween. HOTween animates prop toward 1, and each update turns the
        /// tween's own share of that movement into a value between from and to. That value is sent
        /// by name to the update method on this GameObject.
        /// </summary>
        private void ValueTo(string name, ValueToSetting setting, float from, float to, string onupdate)
        {
            // Example: time 1 with valueRateTime, resuming at 0.25 toward 1, gives 0.75 seconds;
            // resuming at 1 toward 1 gives a zero-length tween.
            var settingTime = (setting.valueRateTime) ? setting.time * Mathf.Abs(to - from) : setting.time;
            // Replaced at OnStart with prop's actual value, because prop may already be partway
            // through when another channel's tween is running.
            var propFrom = startValue;
            HOTween.To(this, settingTime, new TweenParms().Id(name).Prop("prop", endValue).OnUpdate((TweenEvent p_callbackData) => {
                // Channels share prop, so each tween measures its own progress from the value prop
                // had when it started and maps it onto from..to. A tween from endValue to
                // startValue reports a value falling from 1 to 0.
                var rate = (propFrom != endValue) ? (prop - propFrom) / (endValue - propFrom) : endValue;
                var value = Mathf.LerpUnclamped(from, to, rate);
                // DontRequireReceiver means a misspelt method name only leaves the channel static,
                // with no error.
                SendMessage(onupdate, value, SendMessageOptions.DontRequireReceiver);
            }, new object[]{from == startValue}).Ease(setting.ease).Delay(setting.delay)
            .OnStart(() => {
                // Captured after the delay, at the moment the tween really begins moving prop.
                // Example: if prop is 0.4 here, then at 0.7 the rate is 0.3/0.6 = 0.5.
                propFrom = prop;
                if (setting.onStartEvent != null) { setting.onStartEvent.Invoke(); }
            }).OnComplete(()=>{
                if (setting.onCompleteEvent != null) { setting.onCompleteEvent.Invoke(); }
                // Returns the shared prop to 0 once this tween ends, so the next tween starts from
                // a clean value.
                prop = startValue;
            }));
        }
        /// <summary>
        /// Records progress for initValueNow, shapes it through the curve (raw progress when the
        /// curve is null), and writes the interpolated anchored position. Unclamped interpolation
        /// lets curves overshoot past 0..1.
        /// </summary>
        private void MoveUpdate(AnimationCurve curve, Vector2 start, Vector2 end, float value)
        {
            moveValue = value;
            float rate = (curve == null) ? value : curve.Evaluate(value);
            rectTransform.anchoredPosition = Vector2.LerpUnclamped(start, end, rate);
        }
        private void MoveInUpdate(float value)
        {
            MoveUpdate(moveIn.curve, moveIn.from, moveIn.to, value);
        }
        private void MoveOutUpdate(float value)
        {
            // Out passes to as start and from as end, so the falling progress moves the element
            // from from (progress 1) to to (progress 0).
            MoveUpdate(moveOut.curve, moveOut.to, moveOut.from, value);
        }
        private void SizeUpdate(AnimationCurve curve, Vector2 start, Vector2 end, float value)
        {
            sizeValue = value;
            float rate = (curve == null) ? value : curve.Evaluate(value);
            rectTransformSize = Vector2.LerpUnclamped(start, end, rate);
        }
        private void SizeInUpdate(float value)
        {
            SizeUpdate(sizeIn.curve, sizeIn.from, sizeIn.to, value);
        }
        private void SizeOutUpdate(float value)
        {
            SizeUpdate(sizeOut.curve, sizeOut.to, sizeOut.from, value);
        }
        /// <summary>
        /// Interpolates Euler angles rather than rotations, so the path follows the angle numbers:
        /// from 350 to 10 degrees turns back through 180 rather than crossing 0.
        /// </summary>
        private void RotationUpdate(AnimationCurve curve, Vector3 start, Vector3 end, float value)
        {
            rotationValue = value;
            float rate = (curve == null) ? value : curve.Evaluate(value);
            var quaternion = new Quaternion();
            quaternion.eulerAngles = Vector3.LerpUnclamped(start, end, rate);
            rectTransform.localRotation = quaternion;
        }
        private void RotationInUpdate(float value)
        {
            RotationUpdate(rotationIn.curve, rotationIn.from, rotationIn.to, value);
        }
        private void RotationOutUpdate(float value)
        {
            RotationUpdate(rotationOut.curve, rotationOut.to, rotationOut.from, value);
        }
        private void ScaleUpdate(AnimationCurve curve, Vector3 start, Vector3 end, float value)
        {
            scaleValue = value;
            float rate = (curve == null) ? value : curve.Evaluate(value);
            rectTransform.localScale = Vector3.LerpUnclamped(start, end, rate);
        }
        private void ScaleInUpdate(float value)
        {
            ScaleUpdate(scaleIn.curve, scaleIn.from, scaleIn.to, value);
        }
        private void ScaleOutUpdate(float value)
        {
            ScaleUpdate(scaleOut.curve, scaleOut.to, scaleOut.from, value);
        }
        /// <summary>
        /// Changes only RGB and keeps the current alpha, so the Fade channel can run at the same
        /// time; writing through color re-runs the SetColor cascade.
        /// </summary>
        private void ColorUpdate(AnimationCurve curve, Color start, Color end, float value)
        {
            colorValue = value;
            float rate = (curve == null) ? value : curve.Evaluate(value);
            float r = Mathf.LerpUnclamped(start.r, end.r, rate);
            float g = Mathf.LerpUnclamped(start.g, end.g, rate);
            float b = Mathf.LerpUnclamped(start.b, end.b, rate);
            float a = color.a;
            color = new Color(r, g, b, a);
        }
        private void ColorInUpdate(float value)
        {
            ColorUpdate(colorIn.curve, colorIn.from, colorIn.to, value);
        }
        private void ColorOutUpdate(float value)
        {
            ColorUpdate(colorOut.curve, colorOut.to, colorOut.from, value);
        }
        /// <summary>
        /// Changes only alpha and keeps the current RGB, the counterpart of ColorUpdate.
        /// </summary>
        private void FadeUpdate(AnimationCurve curve, float start, float end, float value)
        {
            fadeValue = value;
            float rate = (curve == null) ? value : curve.Evaluate(value);
            float r = color.r;
            float g = color.g;
            float b = color.b;
            float a = Mathf.LerpUnclamped(start, end, rate);
            color = new Color(r, g, b, a);
        }
        private void FadeInUpdate(float value)
        {
            FadeUpdate(fadeIn.curve, fadeIn.from, fadeIn.to, value);
        }
        private void FadeOutUpdate(float value)
        {
            FadeUpdate(fadeOut.curve, fadeOut.to, fadeOut.from, value);
        }
    }
}
