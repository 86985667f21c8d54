/*
 * Static front end for a full-screen mask prefab that is created on first use and kept across
 * scene loads. It fades the mask through its IndicatorAnimation, switches its touch collider from
 * the touchEnabled and isTutorial flags, and parents highlight and focus objects under that
 * collider's parent, tracked by key in focusObjects. The color getter and FadeSpeed need an
 * earlier Initialize; the avatar methods do nothing until one has run.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Util;
using App.View.Common.Animation;

namespace App.View.Common{
	public class CameraMask {
		private const float DEFAULT_FADE_TIME = 0.1f; 
		private static GameObject maskRoot = null;
		private static GameObject focusPrefab = null;
		private static Dictionary<string, GameObject> focusObjects = new Dictionary<string, GameObject>();
		private static float defalutFadeTime = DEFAULT_FADE_TIME; 

		private static IndicatorAnimation indicator;
		private static bool _isTutorial = false;
		private static bool _touchEnabled = true;

		public static Collider touchCollider { get; protected set; }
		public static Collider avatarCollider { get; protected set; }

		public static float WaitFadeTime()
		{
			return defalutFadeTime; 
		}
		
		public static Color color
		{
			get {
				return indicator.texture.color;
			}
			set {
				Initialize();
				indicator.texture.color = value;
			}
		}
		
		private static void Initialize(){
			if( maskRoot == null ){
				// Runs again only if the root has been destroyed. The two colliders are picked out
				// by their child names, and any other collider is ignored.
				maskRoot = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/CameraMask")) as GameObject;
				GameObject.DontDestroyOnLoad( maskRoot );
				var list = maskRoot.GetComponentsInChildren<Collider>();
				foreach( var collider in list ){
					if( collider.name == "Collisiion" ) touchCollider = collider;
					else if( collider.name == "AvatarCollisiion" ) avatarCollider = collider;
				}
			}
			
			if( focusPrefab == null ){
				focusPrefab = Resources.Load("Prefabs/CameraFocus") as GameObject;
			}

			if( indicator == null ) {
				indicator = maskRoot.GetComponent<IndicatorAnimation>();
			}
		}

		public static void AvatarLoadStart()
		{
			// Null until Initialize has found the avatar collider, in which case the call does
			// nothing.
			if( avatarCollider == null ) {
				return ;
			}
			avatarCollider.enabled = true;
		}

		public static void AvatarLoadEnd()
		{
			if( avatarCollider == null ) {
				return ;
			}
			avatarCollider.enabled = false;
		}

		public static bool isTutorial{
			set{
				_isTutorial = value;
				_touchEnabledUpdate();
			}
			get{
				return _isTutorial;
			}
		}
		
		
		public static bool touchEnabled{
			set {
				_touchEnabled = value;
				_touchEnabledUpdate();
			}
			get {
				return _touchEnabled;
			}
		}

		/// <summary>
		/// The touch collider is switched on whenever touch is disabled or tutorial mode is set,
		/// and off otherwise. While TutorialManager reports a running tutorial, a request to enable
		/// touch leaves the collider as it was.
		/// </summary>
		private static void _touchEnabledUpdate(){
			Initialize();
			if( touchEnabled && isTutorial == false ){
				if( TutorialManager.Instance.IsTutorialRunning == false ){
					touchCollider.enabled = false;
				}
			}else {
				touchCollider.enabled = true;
			}
		}
		
		public static void touchForceEnabled(){
			// 画面がタッチできない状態になった場合、チュートリアル中であろうと、なんであろうと、画面をタッチできるようにする
			touchEnabled = true;
			// Set directly because the setter above can leave the collider on. isTutorial stays as
			// it was, so a later flag change can switch the collider back on.
			touchCollider.enabled = false;
		}
		
		public static void StartTutorialMode( System.Action completeCallback = null ) {
			Initialize();
			Fade( 0.3f, WaitFadeTime(), completeCallback );
		}
		
		public static void EndTutorialMode( System.Action completeCallback = null ){
			Initialize();
			Fade( 0f, WaitFadeTime(), delegate(){
				if( completeCallback != null ){
					completeCallback();
				}
			});
		}
		
		public static void Fade( float alpha , float fadeTime = DEFAULT_FADE_TIME , System.Action completeCallback = null ){
			Initialize();
			// Each fade starts from the current alpha: FadeOut after a finished FadeIn goes from 0
			// to 1. A negative fadeTime keeps the speed set by the previous fade.
			indicator.minAlpha = indicator.texture.alpha;
			indicator.maxAlpha = alpha;
			if( fadeTime >= 0 ) indicator.speed = fadeTime;
			indicator.Show( true , completeCallback);
		}
		
		public static void FadeOut( float fadeTime = DEFAULT_FADE_TIME ){
			Fade( 1 , fadeTime );
		}
		
		public static void FadeIn( float fadeTime = DEFAULT_FADE_TIME ){
			Fade( 0.0f , fadeTime, delegate(){ // Callback処理
				// After the fade to transparent, the mask color is reset to black with zero alpha.
				color = new Color( 0f , 0f , 0f , 0f );
			});
		}
		
		public static float FadeSpeed{
			get {
				return indicator.speed;
			}
		}
		
		public static void FadeOutColor( float fadeTime , int r , int g , int b ){
			// r, g and b go into the color unchanged as floats, and alpha starts at 0 before the
			// fade to 1.
			color = new Color( (float)r , (float)g , (float)b , 0.0f );
			Fade( 1.0f , fadeTime );
		}
		
		public static GameObject AddHighlight( string key , GameObject targetObject , Vector2 offset , Vector2 size ){
			Initialize();
			
			GameObject highlight_instance = GameObject.Instantiate(focusPrefab) as GameObject;
			highlight_instance.SetActive(true);
			highlight_instance.name = key;
			UITexture texture = highlight_instance.GetComponentInChildren<UITexture>();
			// The texture takes the given size and the sprite is 50 larger in each dimension: size
			// (200, 100) gives a 200x100 texture and a 250x150 sprite.
			texture.width  = (int)size.x;
			texture.height = (int)size.y;
			UISprite sprite = highlight_instance.GetComponentInChildren<UISprite>();
			sprite.width  = (int)size.x + 50;
			sprite.height = (int)size.y + 50;
			
			highlight_instance.transform.parent = touchCollider.transform.parent;
			highlight_instance.transform.localRotation = Quaternion.identity;
			highlight_instance.transform.localScale = Vector3.one;
			if( targetObject != null ){
				// Copies the target's world position, then adds offset in local space and sets z
				// to 0. Without a target, offset becomes the local position.
				highlight_instance.transform.position = targetObject.transform.position;
				highlight_instance.transform.localPosition = new Vector3(
					highlight_instance.transform.localPosition.x + offset.x,
					highlight_instance.transform.localPosition.y + offset.y,
					0.0f
					);
			}else {
				highlight_instance.transform.localPosition = new Vector3(
					offset.x,
					offset.y,
					0.0f
					);
			}

			// Dictionary.Add throws on a key already in use, so a highlight key must be removed
			// before it is reused.
			focusObjects.Add(key, highlight_instance);
			return highlight_instance;
		}
		
		public static bool RemoveHighlight( string key ){
			if( !focusObjects.ContainsKey(key) ) {
				return false;
			}
			GameObject.Destroy(focusObjects[key]);
			focusObjects.Remove(key);
			return true;
		}
		
		public static void AddFocusObject( string key , GameObject obj , int depth ){
			Initialize();
			obj.transform.parent = touchCollider.transform.parent;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one;

			UnityUtil.ChangeLayersRecursively(obj.transform, maskRoot.layer);
			
			// depth名浅からなんとかしてあげなければいけないのでdepthを再設定
            foreach (var widget in obj.GetComponentsInChildren<UIWidget>(true)) {
				// Shifts every widget, inactive ones included, by depth plus one: a widget at 3
				// with depth 10 ends at 14.
				widget.depth += 1 + depth; // 最初のフォーカス用スプライトは背景
			}

			if( focusObjects.ContainsKey(key) ) {
				// Reusing a key destroys the object stored under it before.
				GameObject.Destroy( focusObjects[key] );
				focusObjects[key] = obj;
			}else {
				focusObjects.Add(key, obj);
			}
		}

		public static bool RemoveFocusObject( string key ){
			if( !focusObjects.ContainsKey(key) ) {
				return false;
			}
			// Only forgets the key; the object stays in the scene under the mask.
			focusObjects.Remove(key);
			return true;
		}

		public static void ClearFocusObject(){
			// Drops every key without destroying any highlight or focus object.
			focusObjects.Clear();
		}
		
		public static GameObject GetFocusObject( string key ){
			if( !focusObjects.ContainsKey(key) ) {
				return null;
			}
			return focusObjects[key];
		}
	}
}
