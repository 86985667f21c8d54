/*
 * Drives a loading overlay. Init picks what to show for an Indicator type. Show and Hide fade the
 * texture's alpha with HOTween. Update redraws the progress bar every frame from the static
 * progress value. For tip screens it shows a shuffled master tip for the last world; in battle,
 * waiting room members can replace the tip image. For the initial data download it loads a tips
 * prefab and hands its views and icons to the download and confirm controllers. Callers write
 * progress, which every instance shares, and Init resets it to zero for these types.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using System.Collections.Generic;
using static App.Global;
using BattleClient.Logic;
using BattleServer.Shared.Message;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Util;
using Sy.Util;
using System.Linq;
using App.Controller.Battle;
using App.Model.Master;
using App.Model.Quest;
using App.Controller.IndicatorDownload;
using App.Controller;

namespace App.View.Common.Animation
{
	using World = App.Model.Quest.World;
	using Tips = App.Model.Master.Tips;
	public class IndicatorAnimation : LoadingAnimationBase
	{
		const string npc_guren = "icon_npc_guren_001";
		const string npc_reona = "icon_npc_reona_001";

		/// <summary>
		/// Shared by every instance; callers write it in 0..1, and a value within float.Epsilon of
		/// 1 is drawn as full.
		/// </summary>
		public static float progress;
		/// <summary>
		/// Value Update actually draws, kept within 0..1.
		/// </summary>
		public static float progressDisplay;

		string _progressLabel = string.Empty;
		/// <summary>
		/// Label then percentage, for example "Loading(50.00%)" for the label Loading at 0.5,
		/// though the number part follows the current culture's format.
		/// </summary>
		static readonly string PROGRESS_FORMAT = "{0}({1}%)";

		/// <summary>
		/// The initial data object.
		/// </summary>
		[SerializeField]
		GameObject initialDataObj;

		/// <summary>
		/// The confirm initial data object.
		/// </summary>
		[SerializeField]
		GameObject initialConfirmObj;

		[SerializeField]
		SpriteView progressBar;

		[SerializeField]
		TextView progressText;

		/// <summary>テキスト</summary>
		[SerializeField]
		TextView textView;

		/// <summary>画像</summary>
		[SerializeField]
		UITexture image;

		/// <summary>メンバーオブジェクト</summary>
		[SerializeField]
		GameObject memberObj;

		/// <summary>
		/// Full bar width read in Awake, before Init shrinks the bar to zero; Update multiplies it
		/// by progressDisplay.
		/// </summary>
		int defaultWidth;
		public UITexture texture;

		/// <summary>
		/// Alpha the texture rests at when hidden; Show also starts its fade from here.
		/// </summary>
		[Range(0f,1f)]
		public float minAlpha;

		/// <summary>
		/// Alpha that Show fades up to and Hide fades down from.
		/// </summary>
		[Range(0f,1f)]
		public float maxAlpha;

		/// <summary>
		/// Fade duration for HOTween; Awake replaces the inspector value with the camera mask's
		/// wait fade time.
		/// </summary>
		public float speed = 0.1f;

		Action onClick;

		int tipsIndex;

		Indicator.Type tipsType;

		DateTime updateTime;

		/// <summary>
		/// Gets the confirm window visible.
		/// </summary>
		/// <value>The confirm window visible.</value>
		public bool confirmWindowVisible
		{
			get
			{
				return this.initialConfirmObj.activeSelf;
			}
			set
			{
				this.initialConfirmObj.SetActive (value);
			}
		}

		/// <summary>
		/// Gets or sets the progress label.
		/// </summary>
		/// <value>The progress label.</value>
		public string progressLabel
		{
			get
			{
				// A null or empty label falls back to the localized default, so Update always has
				// text to show.
				if (string.IsNullOrEmpty (this._progressLabel)) {
					return Localization.Get ("progressLabelDefault");
				}
				return this._progressLabel;
			}
			set
			{
				this._progressLabel = value;
			}

		}

		void Awake ()
		{
			HOTween.Init (true, true, true);
			if (this.progressBar != null) {
				this.defaultWidth = this.progressBar.width;
			}
			this.speed = App.View.Common.CameraMask.WaitFadeTime ();
		}

		/// <summary>
		/// タイプに応じたIndicatorの設定
		/// </summary>
		/// <param name="type">タイプ</param>
		/// <param name="text">テキスト</param>
		public void Init (Indicator.Type type, string text = "")
		{
			// Resets the shared widgets first so leftovers from a previous type stay hidden; the
			// switch then turns on what each type needs.
			if (this.progressBar != null) {
				this.progressBar.SetWidth (0, 0f, false);
			}
			if (this.progressText != null) {
				this.progressText.gameObject.SetActive (false);
			}
			if (this.memberObj != null) {
				this.memberObj.SetActive (false);
			}
			if (this.textView != null) {
				this.textView.gameObject.SetActive (true);
			}
			this.tipsType = type;
			switch (type) {
			case Indicator.Type.TipsBattle: {
				bool showTips = true;
				// Only another user who is online counts; when one exists, the member list
				// replaces the tip image, but the tip text is still set.
				if (Array.Exists(BattleClient.Logic.Room.Instance.Users.Values.ToArray(),(QuestLobbyUserStatus a)=>a.status.uid != UserService.OwnUser.uid && a.isOnline)) {
					if (this.memberObj != null) {
						this.memberObj.SetActive (true);
					}
					this.BattleMembersShow ();
					showTips = false;
				}
				this.progressLabel = Localization.Get ("Loading");
				progress = IndicatorAnimation.progressDisplay = 0f;
				// Tip drawn from a shuffle of the last world's tips; showTips false skips loading
				// its image.
				this.InitTips (MasterCacher<TipsCacher, Tips>.Instance().GetShuffle(World.lastWorldId,false),showTips);
				} break;
			case Indicator.Type.Tips: {
				this.progressLabel = Localization.Get ("Loading");
				progress = IndicatorAnimation.progressDisplay = 0f;
				this.InitTips (MasterCacher<TipsCacher, Tips>.Instance().GetShuffle(World.lastWorldId,false));
				}break;
			case Indicator.Type.InitialDataDownload:
				progress = IndicatorAnimation.progressDisplay = 0f;
				// Requests the initialdata bundle in the tips slot, then instantiates its
				// TipsObject so its views feed the download list and its icons feed the confirm
				// dialog.
				string path = BattleServer.Shared.Util.Util.PathCombine ("tips", "initialdata");
				SySingleton<SyResourcesSlot>.Instance.Tips.Request (path);
				App.Util.CoroutineWrapper.BeginCoroutine (Sy.Util.SyResources.Load (path,false,(Sy.Util.SyResources.Handle handle) => {
					var grid = global::UnityEngine.Object.Instantiate (handle.GetObject("initialdata",true)) as TipsObject;
					this.InitialData(grid.views);
					this.InitialIcon(grid.icons);
				}));
				break;
			}
			// TipsBattle ignores the text argument, and an empty text keeps the tip text set
			// above.
			if (this.textView != null && type != Indicator.Type.TipsBattle && !string.IsNullOrEmpty (text)) {
				this.textView.text = text;
			}
		}

		/// <summary>
		/// UIを表示する
		/// </summary>
		/// <param name="hideDisplay">If set to <c>true</c> hide display.</param>
		/// <param name="complete">Complete.</param>
		public override void Show (bool hideDisplay = true, Action complete = null,Action onClick = null)
		{
			this.onClick = onClick;
			// Finishing a running fade first keeps two tweens from fighting over alpha.
			if (HOTween.IsTweening (this.texture)) {
				HOTween.Complete (this.texture);
			}
			this.texture.alpha = this.minAlpha;
			this.gameObject.SetActive (true);
			// With hideDisplay false, or when minAlpha equals maxAlpha, complete runs at once and
			// the texture stays at minAlpha; otherwise complete runs when the fade ends.
			if (!hideDisplay || this.texture.alpha == this.maxAlpha) {
				if (complete != null) {
					complete();	
				}
			} else {
				HOTween.To (this.texture,this.speed,new TweenParms().Prop("alpha",this.maxAlpha).OnComplete(()=>{
					if (complete != null) {
						complete();	
					}
				}));	
			}
		}

		/// <summary>
		/// ロード待機のメンバー一覧を表示する
		/// </summary>
		void BattleMembersShow ()
		{
			var script = this.memberObj.GetComponent<IndicatorBattleController> ();
			script.ShowMemberList ();
		}

		void InitialData (List<ModuleTips> childs)
		{
			var script = this.initialDataObj.GetComponent<IndicatorDownloadController> ();
			App.Util.CoroutineWrapper.BeginCoroutine (script.SetData (childs));
		}

		void InitialIcon (Texture[] icons)
		{
			var script = this.initialConfirmObj.GetComponent<DialogController> ();
			// Array.Find yields null when no icon has the name, and Notify pushes both values to
			// the dialog.
			script.Dispatcher.Set (IndicatorAnimation.npc_guren, System.Array.Find (icons, (Texture a) => {
				return a.name == IndicatorAnimation.npc_guren;
			}));
			script.Dispatcher.Set (IndicatorAnimation.npc_reona, System.Array.Find (icons, (Texture a) => {
				return a.name == IndicatorAnimation.npc_reona;
			}));
			script.Dispatcher.Notify ();
		}

		/// <summary>
		/// TIPSを設定する
		/// </summary>
		/// <param name="text">テキスト</param>
		/// <param name="resourceid">画像ID</param>
		void SetTips (string text, string resourceid, bool showtipsres)
		{
			if (this.textView != null) {
				this.textView.text = text;
			}

			if (this.image != null) {
				this.image.gameObject.SetActive (false);
			}

			if (!string.IsNullOrEmpty (resourceid) && showtipsres) {
				string path = BattleServer.Shared.Util.Util.PathCombine ("tips", resourceid);
				// Drops the slot's previous tip resource before requesting this one.
				SySingleton<SyResourcesSlot>.Instance.Tips.Destroy ();
				SySingleton<SyResourcesSlot>.Instance.Tips.Request (path);
				Sy.Util.SyResources.LoadRequest (path, false, (Sy.Util.SyResources.Handle handle) => {
					this.image.SetTexture (path, resourceid, false, handle.GetObject<Texture2D> (resourceid, true));
					this.image.MakePixelPerfect ();
					// Only resource ids ending in _CP make the image visible, at two thirds of its
					// pixel-perfect width with integer division, e.g. 300 becomes 200; other
					// images stay hidden.
					if (path.Substring (path.Length - 3) == "_CP") {
						this.image.width = this.image.width * 2 / 3;
						this.image.gameObject.SetActive (true);
					}
				});
			}
		}

		/// <summary>
		/// DBからデータを取り出し、ローディング画面の初期化を行う
		/// </summary>
		/// <param name="t">T.</param>
		void InitTips (Model.Master.Tips t, bool showtipsres = true)
		{
			// Unpacks the master tip row into its text and image id.
			this.SetTips (t.text, t.resource_id, showtipsres);
		}

		/// <summary>
		/// 画面閉じる
		/// </summary>
		public void Close ()
		{
			// Hides through Indicator using the type last given to Init.
			Indicator.Hide (this.tipsType);
		}
			
		/// <summary>
		/// UIを非表示にする
		/// </summary>
		/// <param name="hideDisplay">If set to <c>true</c> hide display.</param>
		/// <param name="complete">Complete.</param>
		public override void Hide (bool hideDisplay = true, Action complete = null)
		{
			// Activated first so the tween target is live; each branch deactivates it before
			// calling complete.
			this.gameObject.SetActive (true);
			if (!hideDisplay) {
				texture.alpha = minAlpha;
				this.gameObject.SetActive (false);
				if (complete != null) {
					complete();
				}
			} else if (texture.alpha == this.minAlpha) {
				this.gameObject.SetActive (false);
				if(complete != null){
					complete ();
				}
			} else {
				if (HOTween.IsTweening (this.texture)) {
					HOTween.Complete (this.texture);
				}
				// The fade restarts from maxAlpha even if an earlier fade was partway through.
				texture.alpha = maxAlpha;
				HOTween.To (this.texture,this.speed,new TweenParms().Prop("alpha",this.minAlpha).OnComplete(()=>{
					this.gameObject.SetActive (false);
					if (complete != null) {
						complete();
					}
				}));
			}
		}

		/// <summary>
		/// 画面ツール表示処理
		/// </summary>
		void Update ()
		{
			// TransitionMiddle screens and prefabs without a bar skip all progress drawing.
			if (this.tipsType != Indicator.Type.TransitionMiddle && this.progressBar != null) {
				// Because progressDisplay is set to progress here, delta below is zero and the bar
				// follows progress directly, clamped to 0..1; for example, defaultWidth 300 and
				// progress 0.5 give width 150.
				progressDisplay = progress;
				if (Math.Abs (progress - 1f) < float.Epsilon) {
					progressDisplay = 1f;
				} else {
					var delta = Math.Abs (progressDisplay - progress);
					if (delta > float.Epsilon) {
						delta *= (30f * UnityEngine.Time.deltaTime);
						if (progressDisplay > progress) {
							progressDisplay -= delta;
							if (progressDisplay <= progress) {
								progressDisplay = progress;
							}
						} else {
							progressDisplay += delta;
							if (progressDisplay >= progress) {
								progressDisplay = progress;
							}
						}
					}
					progressDisplay = Mathf.Clamp01 (progressDisplay);
				}
				this.progressBar.gameObject.SetActive (true);
				this.progressBar.width = (int)(this.defaultWidth * progressDisplay);
				if (this.progressText != null) {
					this.progressText.gameObject.SetActive (true);
					this.progressText.text = string.Format (PROGRESS_FORMAT, this.progressLabel, (100f * progressDisplay).ToString("N"));
				}
			}
		}

		/// <summary>
		/// Runs the callback passed to the most recent Show; nothing happens when that Show got
		/// null.
		/// </summary>
		private void OnClick()
		{
			if (this.onClick != null) {
				this.onClick ();
			}
		}
	}
}
