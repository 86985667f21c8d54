/*
 * Lets the user browse saved artifact sets, preview one on the avatar, save the current gear into
 * a set, delete a set, or hand a set's gear back to the opening dialog. OnLoad reads a close
 * callback plus the current equipment and dress from the request, fetches the set list and fills
 * the combo box, then runs OnChangeComboBox. OnChangeComboBox is the single refresh path that the
 * initial load, Save and Delete all go through. currentSetId holds the combo box's parsed value
 * and is used directly as an index into Global.ArtifactService.artifactsets, so set ids must line
 * up with array positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model.Artifact;
using App.Util;
using App.View;
using App.View.Actor;
using App.View.Common;
using App.View.Common.Button;
using UnityEngine;
using App.View.ItemList;

namespace App.Controller.Status
{
	/// <summary>
	/// アーティファクトセット
	/// </summary>
	public class EquipmentSetController : DialogController
	{
		// 装備変更系ボタン
		[SerializeField]
		ButtonBase equipButton;
		// セット保存系ボタン
		[SerializeField]
		ButtonBase saveButton;
		// セット削除系ボタン
		[SerializeField]
		ButtonBase deleteButton;
		// 閉じるボタン
		[SerializeField]
		ButtonBase closeButton;

		// 装備／外見 アイコン
		[SerializeField]
		UIButtonAnimation dressButtonIcon;
		// アーティファクトセット選択 コンボボックス
		[SerializeField]
		ComboBox comboBox;
		// アーティファクトセットの名前
		[SerializeField]
		TextView setName;
		// アバター表示 レンダリングテクスチャ用スクリーン
		[SerializeField]
		AvatarRenderTexture avatarView;
		[SerializeField]
		GameObject avatarTexture;
		[SerializeField]
		GameObject silhouette;
		// アーティファクトリスト
		[SerializeField]
		ScrollView scrollView;
		// 新規作成メッセージ
		[SerializeField]
		TextView newSetMessage;

		/// <summary>
		/// Invoked when the dialog starts closing, with an equipment/dress pair: the unchanged
		/// current pair by default, or the selected set's pair after the equip button.
		/// </summary>
		Func<EquipmentStatus, EquipmentStatus, IEnumerator> onClose; // 装備変更系コールバック

		/// <summary>
		/// Survives between OnLoad calls on the same instance, so reopening the dialog reselects
		/// the last set unless the job changed.
		/// </summary>
		int currentSetId;
		/// <summary>
		/// Starts at 0, so the first load resets currentSetId only when the user's job id is
		/// nonzero.
		/// </summary>
		int previousJobId;
		/// <summary>
		/// True while the list shows each slot's dress artifact instead of its equipped one; every
		/// combo change turns it off.
		/// </summary>
		bool isDressMode;
		/// <summary>
		/// The user's current gear from the opener; it is compared with the set to enable saving,
		/// and it is what Save writes into the set.
		/// </summary>
		EquipmentStatus currentEquipment;
		EquipmentStatus currentDress;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			onClose = request.Get<Func<EquipmentStatus, EquipmentStatus, IEnumerator>>("OnClose");
			currentEquipment = request.Get<EquipmentStatus>("equipment");
			currentDress = request.Get<EquipmentStatus>("dress");
			// Default close behaviour returns the gear unchanged; OnClickEquipButtom replaces this
			// to return the set instead.
			onCloseStart = () => {
				// 装備変更系ダイアログに返す
				CoroutineWrapper.BeginCoroutine(onClose(currentEquipment, currentDress));
			};
			// jobが変わった場合はID0に戻す
			if (previousJobId != Global.UserService.OwnUser.job_id) {
				// After a job change, fall back to the first set so an index chosen under another
				// job is not reused.
				currentSetId = 0;
			}
			previousJobId = Global.UserService.OwnUser.job_id;
			// アーティファクトセットリストを取得
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSetList());
			// コンボボックスを設定
			InitComboBox(currentSetId);
			// Uses the same refresh as a user selection so the first view matches a manual pick.
			yield return CoroutineWrapper.BeginCoroutine(OnChangeComboBox());
		}

		/// <summary>
		/// アーティファクトリストを表示
		/// </summary>
		void SetEquipmentList()
		{
			ArtifactSet artifactSet = Global.ArtifactService.artifactsets[currentSetId];
			// スクロールバー表示切り替え
			scrollView.GetComponentInParent<UIScrollView>().verticalScrollBar.gameObject.SetActive(!artifactSet.isNew);
			// 新規作成かどうか
			if (artifactSet.isNew) {
				newSetMessage.gameObject.SetActive(true);
				// Clearing "equipment" empties the list; the early return leaves the new-set
				// message visible and skips dress colouring.
				Dispatcher.Set("equipment", null);
				Dispatcher.Notify();
				return;
			}

			// アーティファクトリストを作成
			var equipments = new List<Artifact>();
			// One entry per visible Position in enum order, so the list has a fixed length no
			// matter how many slots are filled.
			foreach (App.Model.Master.Artifact.Position position in Enum.GetValues(typeof(App.Model.Master.Artifact.Position))) {
				// 非表示の部位は除外
				if (App.Model.Master.Artifact.IsHidePosition(position)) {
					continue;
				}
				Artifact artifact = artifactSet.equips.artifacts.ContainsKey(position.ToString()) ? artifactSet.equips.artifacts[position.ToString()] : null;
				// 空きの場合はスロット番号だけ情報をもったアーティファクトモデルを渡す
				if (!artifactSet.equips.artifacts.ContainsKey(position.ToString())) {
					// An empty slot gets a placeholder whose master carries only the position and
					// empty names, so the view can still draw the slot.
					artifact = new Artifact();
					artifact.Master = new App.Model.Master.Artifact { position = position, name = string.Empty, female_name = string.Empty };
					artifact.SetGender( Global.UserService.OwnUser.status.avatar.gender );
				}
				else {
					artifact.SetGender( Global.UserService.OwnUser.status.avatar.gender );
				}
				equipments.Add(artifact);
			}

			// Notify rebuilds the views from these keys, so it must run before the colouring loop
			// below, which reads scrollView.GetViews().
			Dispatcher.Set("Status", Global.UserService.OwnUser.status);
			Dispatcher.Set("EquipArtifacts", artifactSet.equips.artifacts);
			Dispatcher.Set("equipment", equipments);
			Dispatcher.Notify();

			// 外見に差し替えのあるアーティファクトは色を付ける
			foreach (var child in scrollView.GetViews()) {
				// The cast expects every child of this list to be an EquipmentItemView.
				EquipmentItemView view = child as EquipmentItemView;
				string position = view.GetPositionString(scrollView.GetViews());
				// Slots that have a dress entry in the set are tinted so the user sees an
				// appearance override.
				if (artifactSet.dress.artifacts.ContainsKey(position)) {
					view.ChangeDressColor();
				}
			}

			newSetMessage.gameObject.SetActive(false);
		}

		/// <summary>
		/// アーティファクトセットのコンボボックスを作成
		/// </summary>
		void InitComboBox(int value)
		{
			string label = Localization.Get("Type");
			// Clearing first keeps repeated calls from duplicating entries.
			comboBox.Clear();
			foreach (ArtifactSet artifactSet in Global.ArtifactService.artifactsets) {
				// The item value is the set id as a string and the label is the set name;
				// OnChangeComboBox parses the value back.
				comboBox.AddItem(artifactSet.id.ToString(), artifactSet.name);
			}
			// The selection and the change handler are set before Init.
			comboBox.value = value.ToString();
			comboBox.changeEvent = OnChangeComboBox;
			comboBox.Init();
		}

		// コンボボックスの値が変更されたとき
		IEnumerator OnChangeComboBox()
		{
			// The parsed value becomes the index used for every artifactsets lookup below.
			currentSetId = int.Parse(comboBox.value);
			SetEquipmentList();
			// ドレスOFF
			isDressMode = false;
			// Puts the dress toggle icon back to its off sprite, matching isDressMode = false.
			dressButtonIcon.GetComponentInChildren<SpriteView>().SetSprite("icon_st_014");
			// 名前を設定
			setName.GetComponent<UIInput>().value = string.Empty;
			setName.text = Global.ArtifactService.artifactsets[currentSetId].name;
			// アバターを設定
			yield return CoroutineWrapper.BeginCoroutine(SetAvatar());
			// 新規作成かどうか
			silhouette.SetActive(Global.ArtifactService.artifactsets[currentSetId].isNew);
			avatarTexture.SetActive(!Global.ArtifactService.artifactsets[currentSetId].isNew);
			equipButton.buttonEnabled = !Global.ArtifactService.artifactsets[currentSetId].isNew;
			deleteButton.buttonEnabled = !Global.ArtifactService.artifactsets[currentSetId].isNew;
			// Runs last, after the set's stealth flags have been copied in SetAvatar, because the
			// comparison includes stealth.
			SetSaveButtonEnable();
		}

		/// <summary>
		/// アバターを設定
		/// </summary>
		IEnumerator SetAvatar()
		{
			// New sets have nothing to render.
			if (Global.ArtifactService.artifactsets[currentSetId].isNew) {
				yield break;
			}

			// アーティファクトとステルスを同期
			Dictionary<string, bool> stealth = Global.ArtifactService.artifactsets[currentSetId].stealth;
			// Copies the set's stealth flags, keyed by artifact id string, onto the set's own
			// artifact objects so the render reflects them.
			foreach (KeyValuePair<string, Artifact> kvp in Global.ArtifactService.artifactsets[currentSetId].equips.artifacts) {
				if (stealth.ContainsKey(kvp.Value.artifactId.ToString())) {
					kvp.Value.stealth = stealth[kvp.Value.artifactId.ToString()];
				}
			}

			// テクスチャ再描画
			var tmpDress = Global.UserService.OwnUser.CurrentJob.dress;
			// The user's current job gear is swapped for the set's so UpdateAvatar renders the
			// set; the saved values are put back below.
			var tmpEquip = Global.UserService.OwnUser.CurrentJob.equipment;
			Global.UserService.OwnUser.CurrentJob.dress = Global.ArtifactService.artifactsets[currentSetId].dress;
			Global.UserService.OwnUser.CurrentJob.equipment = Global.ArtifactService.artifactsets[currentSetId].equips;

			avatarView.UpdateAvatar(Global.UserService.OwnUser.status);

			// モデル切り替え終了待ち
			yield return CoroutineWrapper.BeginCoroutine(AvatarCache.Instance.WaitForBuilding(Global.UserService.OwnUser.uid));

			// The restore happens only after WaitForBuilding finishes, so the build sees the set's
			// gear the whole time.
			Global.UserService.OwnUser.CurrentJob.dress = tmpDress;
			Global.UserService.OwnUser.CurrentJob.equipment = tmpEquip;
		}

		/// <summary>
		/// 保存ボタンの有効／無効を切り替え
		/// </summary>
		void SetSaveButtonEnable()
		{
			// Save is enabled when the JSON of the set's equips, dress or stealth differs from the
			// current gear's. For example, identical artifacts but one stealth flag true in the
			// set and false now gives different stealth strings, so the button enables.
			string comboArtifacts = JsonFx.JsonWriter.Serialize(Global.ArtifactService.artifactsets[currentSetId].equips.artifacts);
			string comboDress = JsonFx.JsonWriter.Serialize(Global.ArtifactService.artifactsets[currentSetId].dress.artifacts);
			string comboStealth = JsonFx.JsonWriter.Serialize(Global.ArtifactService.artifactsets[currentSetId].stealth);
			string equipArtifacts = JsonFx.JsonWriter.Serialize(currentEquipment.artifacts);
			string equipDress = JsonFx.JsonWriter.Serialize(currentDress.artifacts);
			Dictionary<string, bool> equipStealth = new Dictionary<string, bool>();
			// The current stealth map is built as in Save: each artifact's own flag first, then
			// overrides from currentEquipment.stealth, with int keys turned into strings to match
			// the set's string-keyed map.
			foreach (Artifact artifact in currentEquipment.artifacts.Values) {
				equipStealth[artifact.artifactId.ToString()] = artifact.stealth;
			}
			foreach (KeyValuePair<int, bool> kvp in currentEquipment.stealth) {
				equipStealth[kvp.Key.ToString()] = kvp.Value;
			}
			string equipStealthstr = JsonFx.JsonWriter.Serialize(equipStealth);
			saveButton.buttonEnabled = comboArtifacts != equipArtifacts || comboStealth != equipStealthstr || comboDress != equipDress;
		}

		public void OnChangeNameText()
		{
			// Any name edit enables saving, even if the resulting text equals the old name.
			saveButton.buttonEnabled = true;
		}

		void OnClickLeftButton()
		{
			int value = int.Parse(comboBox.value);
			if (currentSetId == 0) {
				// Wraps backwards: with 4 sets and set 0 selected, value becomes 4 and the
				// pre-decrement gives 3.
				value = Global.ArtifactService.artifactsets.Length;
			}
			comboBox.value = (--value).ToString();
		}

		void OnClickRightButton()
		{
			int value = int.Parse(comboBox.value);
			// Wraps forwards: with 4 sets and set 3 selected, ++value is 4, equal to Length, so it
			// becomes 0.
			if (++value == Global.ArtifactService.artifactsets.Length) {
				value = 0;
			}
			comboBox.value = value.ToString();
		}

		void OnClickDressButton()
		{
			// The icon animation is switched off while the views are rewritten and switched back
			// on at the end.
			dressButtonIcon.enabled = false;
			isDressMode = !isDressMode;
			dressButtonIcon.GetComponentInChildren<SpriteView>().SetSprite(isDressMode ? "icon_st_015" : "icon_st_014");
			// レイアウトを更新
			foreach (var child in scrollView.GetViews()) {
				EquipmentItemView view = child as EquipmentItemView;
				string position = view.GetPositionString(scrollView.GetViews());
				Artifact dressArtifact;
				// TryGetValue leaves dressArtifact null for a slot with no dress entry.
				Global.ArtifactService.artifactsets[currentSetId].dress.artifacts.TryGetValue(position, out dressArtifact);
				// 外見モードだったらデータを入れ替え
				if (isDressMode) {
					// In dress mode each view shows the dress artifact, which may be null.
					view.SetDress(dressArtifact);
				}
				else {
					// Otherwise the view's own artifact is shown again and the dress tint
					// reapplied, as in SetEquipmentList.
					view.UpdateWidget(view.artifact);
					if (dressArtifact != null) {
						view.ChangeDressColor();
					}
				}
			}
			dressButtonIcon.enabled = true;
		}

		/// <summary>
		/// 装備変更ダイアログへ
		/// </summary>
		void OnClickEquipButtom()
		{
			// セットにあるアーティファクト
			EquipmentStatus equip = Global.ArtifactService.artifactsets[currentSetId].equips;
			EquipmentStatus dress = Global.ArtifactService.artifactsets[currentSetId].dress;

			// ステルス反映
			List<Artifact> artifacts = BattleServer.Shared.Logic.UserArtifactCacher.Instance().GetAll();
			foreach (KeyValuePair<string, bool> kvp in Global.ArtifactService.artifactsets[currentSetId].stealth) {
				var artifact = artifacts.Find((a) => a.artifactId.ToString() == kvp.Key);
				if (artifact != null && artifact.stealth != kvp.Value) {
					equip.stealth[artifact.artifactId] = kvp.Value;
				}
			}

			// 装備変更ダイアログに返す
			onCloseStart = () => {
				CoroutineWrapper.BeginCoroutine(onClose(equip, dress));
			};
			avatarTexture.SetActive(false);
			Close();
		}

		/// <summary>
		/// セットを保存
		/// </summary>
		void OnClickSaveButtom()
		{
			// A new set is saved at once; an existing one first asks for confirmation to
			// overwrite, with Save as the confirm action.
			if (Global.ArtifactService.artifactsets[currentSetId].isNew) {
				CoroutineWrapper.BeginCoroutine(Save());
			}
			else {
				CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDangerDialog("", "EquipmentSetCaution", "Overwrite", "Cancel", Save, null), this);
			}
		}

		IEnumerator Save()
		{
			// 保存
			Dictionary<string, int> equip = currentEquipment.GetArtifact();
			Dictionary<string, int> dress = currentDress.GetArtifact();
			Dictionary<int, bool> stealth = new Dictionary<int, bool>();
			foreach (Artifact artifact in currentEquipment.artifacts.Values) {
				stealth[artifact.artifactId] = artifact.stealth;
			}
			foreach (KeyValuePair<int, bool> kvp in currentEquipment.stealth) {
				stealth[kvp.Key] = kvp.Value;
			}
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSaveSet(currentSetId, equip, dress, stealth, setName.text));
			// ダイアログを開く
			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("EquipmentSetDone", "OK"), this);
			// アーティファクトセットリストを取得
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSetList());
			// currentSetId is unchanged, so the refresh reselects the same slot with the reloaded
			// data.
			yield return CoroutineWrapper.BeginCoroutine(OnChangeComboBox());
		}

		/// <summary>
		/// セットを削除
		/// </summary>
		void OnClickDeleteButton()
		{
			string name = Global.ArtifactService.artifactsets[currentSetId].name;
			// The set name is inserted into the localized caution text; Delete runs only if the
			// user confirms.
			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDangerDialog("", string.Format(Localization.Get("EquipmentSetDeleteCaution"), name), "delete", "Cancel", Delete, null), this);
		}

		IEnumerator Delete() {
			// The name is read before the request so the done message can still show it.
			string name = Global.ArtifactService.artifactsets[currentSetId].name;

			// 削除
			Dictionary<string, int> empty = new Dictionary<string, int>();
			// Deleting is a save of this id with empty equipment, dress, stealth and name.
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSaveSet
				(currentSetId, empty, empty, new Dictionary<int, bool>(), string.Empty));
			// ダイアログを開く
			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(string.Format(Localization.Get("EquipmentSetDeleteDone"), name), "OK"), this);
			// アーティファクトセットリストを取得
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSetList());
			yield return CoroutineWrapper.BeginCoroutine(OnChangeComboBox());
		}

		void OnClickCloseButton()
		{
			// そのまま閉じる
			avatarTexture.SetActive(false);
			Close();
		}
	}
}
