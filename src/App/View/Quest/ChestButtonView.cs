/*
 * A chest button that shows a countdown or a ready badge. ToShow picks one entry from the treasure
 * box service in priority order: an opened chest past its end date, a salary past its end date,
 * any opened chest, the first chest, and finally the first salary. SetData then starts Loop, which
 * refreshes the time label until server time passes endDate and then shows the badge.
 */
using UnityEngine;
using System.Collections;
using App.Model;
using App.Util;
using App.View.Common;

namespace App.View.Quest {
	public class ChestButtonView : ViewBase {
		[SerializeField]
		protected TextView timeLabel;
		[SerializeField]
		protected UISprite icon;
		[SerializeField]
		protected GameObject badge;

		public const string resourceId = "oibnd00601"; 

		private Model.Chest.Salary salary;

		private void Start() {
			icon.spriteName = resourceId;
			icon.atlas = new Model.Master.Item().GetAtlas( icon.spriteName );
			badge.SetActive( false );
			timeLabel.gameObject.SetActive( false );
		}

		/// <summary>
		/// データをセットし、タイマーの表示に必要な情報が取れていれば表示を開始します。
		/// </summary>
		public void ToShow() {
			Model.Chest.Chest chest = null;
			// This local shadows the salary field. The field is only set inside SetData.
			Model.Chest.Salary salary = null;

			// 開封済の宝箱
			chest = System.Array.Find( Global.TreasureboxService.chestList,
				a => a.status == Model.Chest.Chest.ChestStatus.open && Service.HttpClient.ServerTimeNow > a.endDate );
			if (chest != null) {
				SetData( chest );
				return;
			}

			// 受領済の報酬
			salary = System.Array.Find( Global.TreasureboxService.salaryList, a => Service.HttpClient.ServerTimeNow > a.endDate );
			if (salary != null) {
				SetData( salary );
				return;
			}

			// 開封中の宝箱
			chest = System.Array.Find( Global.TreasureboxService.chestList, a => a.status == Model.Chest.Chest.ChestStatus.open );
			if (chest != null) {
				SetData( chest );
				return;
			}

			// ルピの宝箱以外つまり所持品の場合
			if (Global.TreasureboxService.chestList.Length > 0) {
				// When chestList is empty, the fallback below needs salaryList to hold at least
				// one element.
				SetData( Global.TreasureboxService.chestList[ 0 ] );
				return;
			}

			// 未受領の報酬
			SetData( Global.TreasureboxService.salaryList[ 0 ] );
		}

		/// <summary>
		/// データをセットし、タイマーの表示に必要な情報が取れていれば表示を開始します。
		/// </summary>
		/// <param name="salary">所持アイテム、または受領した給与の情報です。</param>
		public void SetData( Model.Chest.Salary salary ) {
			this.salary = salary;
			badge.SetActive( false );
			timeLabel.gameObject.SetActive( true );

			// A chest still in init status hides the timer and starts no loop.
			if (salary is Model.Chest.Chest) {
				var chest = salary as Model.Chest.Chest;
				if (chest.status == Model.Chest.Chest.ChestStatus.init) {
					// 未開封であれば表示から外す。アニメーションを待ってくださいというのも手だが...
					timeLabel.gameObject.SetActive( false );
					return;
				}
			}
			CoroutineWrapper.BeginCoroutine( Loop(), this );
		}

		private IEnumerator Loop() {
			// Once server time is past endDate, the badge replaces the timer and the loop ends.
			if (Service.HttpClient.ServerTimeNow > salary.endDate) {
				badge.SetActive( true );
				timeLabel.gameObject.SetActive( false );
				yield break;
			}

			// 1秒後
			yield return new WaitForSeconds( UnityUtil.RunningTime( timeLabel, salary.endDate ) );
			// Loop runs again as a fresh coroutine after the wait UnityUtil.RunningTime returns.
			// The check therefore repeats until endDate passes.
			yield return CoroutineWrapper.BeginCoroutine( Loop(), this );
		}
	}
}
