/*
 * A slot showing one owned chest. SetData first hides every part, then shows one of three states:
 * a placeholder when there is no chest, a lock with the unlock hours while the chest is unopened,
 * or a running countdown. The countdown Loop repeats until server time reaches endDate, then
 * switches to the icon plus a badge. SetNullIcon picks a different placeholder sprite when the
 * instance is a SalaryView.
 */
using UnityEngine;
using System.Collections;
using App.Model;
using App.Model.Chest;
using App.Util;
using App.View.Common;

namespace App.View.Quest {
	public class ChestView : ViewBase {
		[SerializeField]
		protected GameObject nullIcon;
		[SerializeField]
		protected UISprite icon;
		[SerializeField]
		protected GameObject lockObject;
		[SerializeField]
		protected GameObject unlockObject;
		[SerializeField]
		protected GameObject badge;

		protected ModelBase _model;
		/// <summary>
		/// Hides every part, so each state shown afterwards starts from a blank slot.
		/// </summary>
		protected void init() {
			nullIcon.SetActive( false );
			icon.gameObject.SetActive( false );
			lockObject.SetActive( false );
			unlockObject.SetActive( false );
			badge.SetActive( false );
		}

		protected void SetNullIcon() {

			if (nullIcon.activeSelf) {
				return; // 無くてもアニメはちゃんと動くので
			}
			
			nullIcon.SetActive( true );
			UISprite nulLicon = nullIcon.GetComponent<UISprite>();
			nulLicon.spriteName = this is SalaryView ? "oibnd00604" : "oibnd00601";
			nulLicon.atlas = new Model.Master.Item().GetAtlas( icon.spriteName );
		}

		/// <summary>
		/// データをセットし、タイマーの表示に必要な情報が取れていれば表示を開始します。
		/// </summary>
		/// <param name="chest">所持宝箱の情報です。</param>
		public void SetData( Chest chest ) {
			// The model is stored before the null check, so the chest property returns null for an
			// empty slot.
			_model = chest;
			init();
			if (chest == null) {
				SetNullIcon(); // getChestに送るオブジェクトがないとエラー出るので
				return;
			}

			icon.gameObject.SetActive( true );
			icon.spriteName = chest.Master.resourceId;
			icon.atlas = new Model.Master.Item().GetAtlas( chest.Master.resourceId );

			if (chest.status == Chest.ChestStatus.init) {
				lockObject.SetActive( true );
				TextView textView = lockObject.GetComponentInChildren<TextView>();
				// An unlockTime of 3 shows "3" followed by the localized "hours".
				textView.text = chest.Master.unlockTime + Localization.Get( "hours" );
				return;
			}
			CoroutineWrapper.BeginCoroutine( Loop(), this );
		}

		private IEnumerator Loop() {
			// Uses >=, so a chest is ready at exactly endDate.
			if (Service.HttpClient.ServerTimeNow >= chest.endDate) {
				init();
				icon.gameObject.SetActive( true );
				badge.SetActive( true );
				yield break;
			} else {
				
				unlockObject.SetActive( true );
				// Requires a child named "Time" under the unlock object that carries a TextView.
				TextView unlockTime = unlockObject.transform.FindChild( "Time" ).GetComponent<TextView>();
				// 1秒後
				yield return new WaitForSeconds( UnityUtil.RunningTime( unlockTime, chest.endDate ) );
				CoroutineWrapper.BeginCoroutine( Loop(), this );
			}
		}

		public Chest chest { get { return _model as Chest; } }
	}
}
