/*
 * Drives a dialog where the player picks owned equipment to sell in bulk or, when the request's
 * "lumprune" flag is set, to convert into runes. OnLoad reads the request, resets the view and
 * fills listView with the owned artifacts. Each icon click adds or removes a row in sellList, and
 * price.text keeps the running total. The sellList rows are the selection state: later steps read
 * each row's "ID" child to learn which artifacts to send. Confirming may ask first about important
 * items, then sends the sell or convert request, refreshes artifact and user data, and either
 * closes or lists the runes created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using App.NGUI;
using BattleServer.Shared.Logic;
using App.Model.Artifact;
using App.Model.Master;
using App.Util;
using App.View.Common;
using App.View.Status;

namespace App.Controller.Status
{
	using Artifact = App.Model.Artifact.Artifact;
	using Rune = App.Model.Master.Rune;
	/// <summary>おまかせ一括売却画面</summary>
	public class EquipmentPackageSaleController : BaseExpansionController
	{
		/// <summary>
		/// Used only in Result, to play the rune creation effect before the created runes are
		/// listed.
		/// </summary>
		[SerializeField]
        XffectLoaderOnNgui xffectLoader;

		/// <summary>タイトルラベル</summary>
		[SerializeField]
		private TextView title;

		/// <summary>ソートラベル</summary>
		[SerializeField]
		private TextView sortLabel;

		/// <summary>売却装備がないラベル</summary>
		[SerializeField]
		private TextView emptyLabel;

		/// <summary>価格ラベル</summary>
		[SerializeField]
		private TextView priceLabel;

		/// <summary>価格表示</summary>
		[SerializeField]
		private TextView price;

		/// <summary>錬成ラベル</summary>
		[SerializeField]
		private TextView runeCreateLabel;

		/// <summary>所持装備リスト</summary>
		[SerializeField]
		private ScrollView listView;

		/// <summary>売却装備リスト</summary>
		[SerializeField]
		private UIGrid sellList;

		/// <summary>売却装備</summary>
		[SerializeField]
		private GameObject sellListItem;

		/// <summary>ソート選択コンボボックス</summary>
		[SerializeField]
		private App.View.ComboBox comboBox;

		/// <summary>ソートボタン</summary>
		[SerializeField]
		private App.View.Common.Button.ButtonBase sortButton;

		/// <summary>売却ボタン</summary>
		[SerializeField]
		private UIButtonAnimation sellButton;

		/// <summary>決定ボタン</summary>
		[SerializeField]
		private UIButtonAnimation okButton;

		/// <summary>閉じるボタン</summary>
		[SerializeField]
		private UIButtonAnimation closeButton;

		/// <summary>売却中ネットワークマスク</summary>
		[SerializeField]
		private UIPanel maskPanel;

		/// <summary>親コントローラ</summary>
		private EquipmentDialogController parent;

		/// <summary>装備データ</summary>
		private List<Artifact> equips;

		/// <summary>ルーン錬成フラグ</summary>
		private bool isRune;

		/// <summary>ロード開始</summary>
		/// <returns>コールーチン</returns>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			// Artifacts in this list are left out of the owned list by UpdateArtifacts, matched by
			// artifactId.
			equips = request.Get<List<Artifact>>("equips");
			parent = request.Get<EquipmentDialogController>("controller");
			isRune = request.Get<bool>("lumprune");
			var filter = request.Get<string>("filter");
			var scroll = request.Get<float>("scroll");
			var index = request.Get<int>("index");

			// 表示内容の更新
			listView.UpdateView(null, false);
			// Both the owned list and the selection list start empty, so rows from an earlier load
			// are dropped.
			sellList.GetComponent<ScrollView>().UpdateView(null, false);
			// The empty message is the mode's button name followed by the shared empty text.
			emptyLabel.text = Localization.Get(isRune ? "RuneCreateButton" : "PackageSellButton");
			emptyLabel.text += Localization.Get("PackageSellEmptyLabel");
			emptyLabel.gameObject.SetActive(true);
			priceLabel.gameObject.SetActive(true);
			runeCreateLabel.gameObject.SetActive(false);
			maskPanel.gameObject.SetActive(false);
			// Putting okButton under maskPanel means it can only appear while the mask is active.
			// Unload moves it back under the "Panel" child.
			okButton.transform.parent = maskPanel.transform;
			okButton.transform.localScale = Vector3.one;
			// Clears the inherited close callback, so one set during an earlier use is not run.
			onCloseStart = null;

			// The total must start as a valid integer, because OnClickIcon, IconCheck and
			// CallExecute all parse it with int.Parse.
			price.text = "0";
			closeButton.gameObject.SetActive(true);
			sellButton.gameObject.SetActive(true);
			okButton.gameObject.SetActive(false);
			sellButton.enabled = true;

			// タイトル
			if (isRune)
			{
				title.text = Localization.Get("LumpRuneTitle");
				priceLabel.text = Localization.Get("LumpRuneCostLabel");
				sellButton.GetComponentInChildren<TextView>().text = Localization.Get("RuneCreateButton");
			}
			else
			{
				title.text = Localization.Get("PackageSellTitle");
				priceLabel.text = Localization.Get("PackageSellCostLabel");
				sellButton.GetComponentInChildren<TextView>().text = Localization.Get("PackageSellButton");
			}

            // Shows the owned count over the cap, for example "45/100".
            dispatcher.Set("ArtifactNum", string.Format("{0}/{1}",Global.ArtifactService.artifacts.Length,Global.UserService.OwnUser.privacyData.max_af_num));
			// 装備リストを更新
			UpdateArtifacts();

			// データを表示に反映
			yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync(), null);

			// Runs after the notify has finished, so the scroll position passed in the request is
			// applied to a list that is already built.
			listView.GetComponentInParent<NGUIUIScrollView>().ForceUpdateHorizontalScrollBar(scroll);
		}

		/// <summary>
		/// 装備リストを更新
		/// </summary>
		private void UpdateArtifacts(int startIndex = 0)
		{
			// Takes the parent's sorted and filtered list, then removes every entry whose
			// artifactId matches one in equips.
			var artifacts = parent.SortFilter.SortFilterArtifact();
			artifacts.RemoveAll(@_ => equips.Exists(equip => @_.artifactId == equip.artifactId));
			listView.UpdateView(artifacts, false, startIndex);
			listView.GetComponentInParent<UIScrollView>().ResetPosition();
		}

        public void OnClickExpansion()
        {
            // The old cap is saved before the expansion, so the closure can show the increase. If
            // the cap goes from 100 to 110, the message is given 10.
            int currentMaxNum = Global.UserService.OwnUser.privacyData.max_af_num;
            OnCloseStart onClose = () =>
            {
                dispatcher.Set("ArtifactNum", string.Format("{0}/{1}", Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num));
                dispatcher.Notify();
                CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(string.Format(Localization.Get("ExpansionMaxUpMessage"), Global.UserService.OwnUser.privacyData.max_af_num - currentMaxNum), "OK", null, true, false), this);
            };
            OpenExpansion(ExpansionCostType.artifact, Global.ArtifactService.artifacts.Length,Global.UserService.OwnUser.privacyData.max_af_num,onClose);
        }

		/// <summary>ソートボタンのクリックイベント</summary>
		public void OnClickSortButton()
		{
			// When the sort dialog closes, both this dialog's list and the parent's list are
			// rebuilt with the new order.
			DialogController.OnCloseStart onClose = () =>
			{
				// 装備リストを更新
				UpdateArtifacts();
				parent.UpdateArtifacts();
			};

			// The request is built from alternating key and value entries.
			var request = ControllerRequest.Create(new object[] { "OnClose", onClose, "IsEquipmentDialog", true });
			Global.SceneManager.LoadDialog(parent.SortFilter, request, true);
		}

		/// <summary>決定ボタンのクリックイベント</summary>
		private void OnClickButton()
		{
			// 何も選択しない状態で錬成を選択した場合は行動しない
			if (sellList.transform.childCount == 0)
			{
				// With nothing selected, the button is enabled again and nothing is sent.
				sellButton.enabled = true;
				return;
			}

			// One selected artifact is enough to require confirmation. That is the case if it is
			// important, used by the current job, used with job id 0, or has rarity 3 or more.
			bool isImportant = false;
			var title = isRune ? "RuneCreateConfirmTitle" : "EquipSellConfirmTitle";
			var message = isRune ? "EquipLumpRuneConfirmText" : "EquipPackageSellConfirmText";
			var artifacts = UserArtifactCacher.Instance().GetAll();
			foreach (Transform sellArtifactInfo in sellList.transform)
			{
				// The artifact is found by parsing the row's "ID" text and matching it against the
				// cached artifacts.
				var artifact = artifacts.Find(a => a.artifactId == int.Parse(sellArtifactInfo.Find("ID").GetComponent<TextView>().text));
				if (artifact.Master.IsImportant ||
				    artifact.isUsed(Global.UserService.OwnUser.status.jobs, Global.UserService.OwnUser.job_id) ||
				    artifact.isUsed(Global.UserService.OwnUser.status.jobs, 0) ||
				    artifact.Master.rarity >= 3)
				{
					isImportant = true;
					break;
				}
			}
			if (isImportant)
			{
				// CallExecute is passed to the confirm dialog as its action.
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(title, message, "ok", "Cancel", CallExecute, true), null);
			}
			else
			{
				CoroutineWrapper.BeginCoroutine(CallExecute(), null);
			}
			// The button is enabled again at once, without waiting for the request to finish.
			sellButton.enabled = true;
		}

		private IEnumerator CallExecute()
		{
			if(isRune)
			{
				// Rune conversion goes through Lupi.Execute, with the cost taken from price.text
				// and Execute given as the callback. A sale starts Execute directly.
				Lupi.Execute(int.Parse(price.text), Execute, null);
			}
			else
			{
				CoroutineWrapper.BeginCoroutine(Execute(), null);
			}

			yield break;
		}

		/// <summary>選択した装備を実際に売却</summary>
		/// <returns>コールーチン</returns>
		private IEnumerator Execute()
		{
			// ネットワークマスクを表示
			maskPanel.gameObject.SetActive(true);

			// リクエスト用のidリスト
			var artifactIds = new List<int>();
			var sellArtifacts = new List<Artifact>();
            var artifacts = UserArtifactCacher.Instance().GetAll();
			// The ids are collected in the order of the sellList children.
			foreach (Transform sellArtifactInfo in sellList.transform)
			{
				var id = sellArtifactInfo.Find("ID").GetComponent<TextView>().text;
				artifactIds.Add(int.Parse(id));
				sellArtifacts.Add(artifacts.Find(a => a.artifactId == int.Parse(id)));
			}

			// リクエストを送信
			if (isRune)
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestConvertrune(artifactIds), null);
			}
			else
			{
				yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSell(artifactIds), null);
			}

			// データを更新
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList(true), null);
			// The shared artifact cache is rebuilt from the freshly fetched list, so later lookups
			// see the sold or converted items gone.
			BattleServer.Shared.Logic.UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
			// The user is fetched again so that the currency and the artifact cap shown are
			// current.
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), null);

			// 表示を更新
			Global.SceneManager.GetCurrentPanel().Dispatcher.Set("user", Global.UserService.OwnUser);
            dispatcher.Set("ArtifactNum", string.Format("{0}/{1}", Global.ArtifactService.artifacts.Length, Global.UserService.OwnUser.privacyData.max_af_num));
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.GetCurrentPanel().Dispatcher.NotifyAsync(), null);
			// The parent dialog rebuilds its own list from the updated data before the result is
			// shown.
			parent.UpdateArtifacts();
			CoroutineWrapper.BeginCoroutine(Result(), null);
		}
		
		/// <summary>アイコンのクリックイベント</summary>
		private void OnClickIcon(object obj)
		{
			var icon = obj as EquipmentIconView;
			var artifact = icon.GetArtifact();
			// Locked artifacts can be neither selected nor removed.
			if (artifact.isLock) return;

			// 外す
			if (icon.checkTexture.gameObject.activeSelf)
			{
				// Removing a selection deletes its row and subtracts the artifact's rune cost or
				// its sell price from the total.
				var tmp = int.Parse(price.text);
				icon.checkTexture.gameObject.SetActive(false);
				// The row is found by comparing its "ID" text with the artifact's id.
				var last = sellList.GetChildList().Find(a => a.Find("ID").GetComponent<TextView>().text == artifact.artifactId.ToString());
				Destroy(last.gameObject);
				tmp -= isRune ? artifact.Master.runeLupi : artifact.price;
				price.text = tmp.ToString();

				sellList.repositionNow = true;
				// Unity's Destroy takes effect only after the current frame, so the removed row is
				// still counted. A count of 1 therefore means the list is now empty.
				if (sellList.GetChildList().Count == 1) emptyLabel.gameObject.SetActive(true);
			}
			// 付ける
			else
			{
				IconCheck(icon);
			}
		}

		/// <summary>アイコンチェック処理</summary>
		/// <param name="icon">装備アイコン</param>
		private void IconCheck(EquipmentIconView icon)
		{
			icon.checkTexture.gameObject.SetActive(true);
			var tmp = int.Parse(price.text);

			var artifact = icon.GetArtifact();
			// Each new row is named one higher than the last child's name, zero padded to 11
			// digits. For example, a last row "00000000004" gives "00000000005", and an empty list
			// gives "00000000001".
			var minus = sellList.transform.childCount > 0 ? sellList.GetChildList().Last().name : "0";
			var obj = Instantiate(sellListItem) as GameObject;
			obj.transform.parent = sellList.transform;
			obj.transform.localScale = Vector3.one;
			obj.name = (int.Parse(minus) + 1).ToString("00000000000");
			obj.GetComponent<TextView>().text = artifact.Master.GetNameForGender(artifact.GetGender());
			obj.transform.Find("ID").GetComponent<TextView>().text = artifact.artifactId.ToString();
			obj.transform.Find("Level").GetComponent<TextView>().text = artifact.levelLabel;
			// Rows for rarity 3 or more are shown in yellow and the others in white.
			var color = artifact.Master.rarity >= 3 ? TextViewSetting.FontColor.Yellow : TextViewSetting.FontColor.White;
			obj.GetComponent<TextView>().SetTextColor(color);
			obj.transform.Find("Label").GetComponent<TextView>().SetTextColor(color);
			obj.transform.Find("Level").GetComponent<TextView>().SetTextColor(color);
			obj.SetActive(true);
			// Adds the artifact's rune cost in rune mode, or its sell price otherwise, to the
			// total.
			tmp += isRune ? artifact.Master.runeLupi : artifact.price;
			price.text = tmp.ToString();
			emptyLabel.gameObject.SetActive(false);
			sellList.AddChild(obj.transform);
		}

		/// <summary>アイコンを初期化</summary>
		/// <param name="obj">装備アイコン</param>
		public void InitIcon(object obj)
		{
			var icon = obj as EquipmentIconView;
			icon.ShowLevel = true;
			// In rune mode, only artifacts with runePotentialGroupId above 0 can be selected or
			// clicked.
			icon.CanEquip = !isRune || icon.GetArtifact().Master.runePotentialGroupId > 0;
			icon.clickEnabled = icon.CanEquip;

			// 売却対象に含んでいるかどうか
			var found = sellList.GetChildList().Find(a => a.Find("ID").GetComponent<TextView>().text == icon.GetArtifact().artifactId.ToString());
			icon.checkTexture.gameObject.SetActive(found != null);
		}

		/// <summary>結果</summary>
		private IEnumerator Result()
		{
			// ルーンならエフェクト表示
			if (!isRune)
			{
				// A sale ends by closing the dialog, with no result display.
				Close();
				yield break;
			}
            yield return CoroutineWrapper.BeginCoroutine(xffectLoader.LoadEffect("ui_item_to_rune","sys_itemtorune",2), null);

			// After the effect, the dialog switches to its result state. Only okButton is left to
			// leave the dialog.
			priceLabel.gameObject.SetActive(false);
			runeCreateLabel.gameObject.SetActive(true);
			closeButton.gameObject.SetActive(false);
			sellButton.gameObject.SetActive(false);
			okButton.gameObject.SetActive(true);

			sellList.GetComponent<ScrollView>().UpdateView(null, false);

			// 入手表示する分を作り直す
			var result = new Dictionary<int, int>();
			// The ids of the created runes can repeat, so they are counted. For example, [7, 7, 9]
			// becomes {7: 2, 9: 1}.
			foreach (var runeId in Global.ArtifactService.convertruneIds)
			{
				// 作った個数を集計
				if (!result.ContainsKey(runeId)) result[runeId] = 0;
				result[runeId]++;
			}
			foreach (var kvp in result)
			{
				var rune = MasterCacher<RuneCacher, Rune>.Instance().FindFromID(kvp.Key);
				var obj = Instantiate(sellListItem) as GameObject;
				obj.transform.parent = sellList.transform;
				obj.transform.localScale = Vector3.one;
				// Result rows are named by the current child count, not by the zero padded
				// numbering used for selections.
				obj.name = sellList.transform.childCount.ToString();
				obj.GetComponent<TextView>().text = rune.name;
				obj.transform.Find("Label").GetComponent<TextView>().text = "×";
				obj.transform.Find("Level").GetComponent<TextView>().text = kvp.Value.ToString();
				obj.SetActive(true);
				sellList.AddChild(obj.transform);
			}
		}

		/// <summary>アンロードの開始</summary>
		/// <returns>コルーチン</returns>
		public override YieldInstruction Unload()
		{
			// okButton is returned to the "Panel" child before unloading, which undoes the move
			// made in OnLoad.
			okButton.transform.parent = transform.Find("Panel");
			parent.ResetDragDropRoot();
			return base.Unload();
		}
	}
}
