/*
 * Form dialog that creates a guild or edits the player's own guild, chosen by the serialized
 * isInitializeDialog flag. OnLoad fills every combo box first. In edit mode it then copies the
 * current guild's values in; in create mode it presets the name from the nickname and clears the
 * texts. Finally it loads the custom background. OnClickChangeNameButton checks every field and
 * shows all errors together in one dialog. If there are no errors, it sends a create or setting
 * request; after an edit it refreshes an open GuildTopDialog. It then closes itself and shows a
 * confirmation.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using App.Util;
using App.View;
using App.View.Common;
using App.Model;
using UnityEngine;

namespace App.Controller.Guild{
    /// <summary>
    /// ギルド作成、更新ダイアログ
    /// </summary>
	public class InitializeGuildInfoDialogController : DialogController {
		#region Components
        /// <summary>
        /// ギルド名のテキスト
        /// </summary>
        [SerializeField]
        App.View.Common.TextView txtGuildName;

        /// <summary>
        /// ギルド紹介文のテキスト
        /// </summary>
		[SerializeField]
        App.View.Common.TextView txtDescription;

        /// <summary>
        /// ギルド紹介文の入力
        /// </summary>
        [SerializeField]
        UIInput inputDescription;

        /// <summary>
        /// ギルドスローガンのテキスト
        /// </summary>
        [SerializeField]
        App.View.Common.TextView txtSlogan;

        /// <summary>
        /// ギルドスローガンの入力
        /// </summary>
        [SerializeField]
        UIInput inputSlogan;

        /// <summary>
        /// ギルド活動時間の日付のプルダウンリスト
        /// </summary>
        [SerializeField]
		App.View.ComboBox dateComboBox;

        /// <summary>
        /// ギルド活動時間のプルダウンリスト
        /// </summary>
        [SerializeField]
		App.View.ComboBox timeComboBox;

        /// <summary>
        /// ギルドのメンバー数のプルダウンリストリスト
        /// </summary>
        [SerializeField]
		App.View.ComboBox[] memberComboBoxis;

        /// <summary>
        /// ギルドの特徴のプルダウンリストリスト
        /// </summary>
        [SerializeField]
		App.View.ComboBox[] featureComboBoxis;

        /// <summary>
        /// ギルド加入の条件のプルダウンリスト
        /// </summary>
        [SerializeField]
		App.View.ComboBox approvalComboBox;

        /// <summary>
        /// ギルドの採用状況のプルダウンリスト
        /// </summary>
        [SerializeField]
		App.View.ComboBox recommendComboBox;
		#endregion

		#region Variables
        /// <summary>
        /// ギルドを初期化するかどうか
        /// 
        /// 初期化する場合は［真］
        /// 
        /// 更新する場合は［偽］
        /// </summary>
		[SerializeField]
		bool isInitializeDialog = true;
		#endregion

		#region Dialog life-cycle
        /// <summary>
        /// ローディング
        /// </summary>
        /// <param name="request"><see cref="DialogController.Load"/>に渡されたリクエスト</param>
		public override IEnumerator OnLoad(ControllerRequest request){
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), null);

			// Date, time, member and feature boxes start on the "none" placeholder, which
			// validation treats as unset.
			InitializeComboBox(dateComboBox, GuildInformation.activeDate, false);
			InitializeComboBox(timeComboBox, GuildInformation.activeTime, false);

			foreach(var a in memberComboBoxis)
				InitializeComboBox(a, GuildInformation.member, false);

			foreach(var a in featureComboBoxis){
				InitializeComboBox(a, GuildInformation.feature, false);
				a.SetType(ComboBox.ComboBoxType.UpArrow);
			}

			// Approval and recommend have no placeholder and start on "1".
			InitializeComboBox(approvalComboBox, GuildInformation.approval, true, "1");
			InitializeComboBox(recommendComboBox, GuildInformation.recommend, true, "1");

			// Runs after the boxes are filled, so the guild's values match existing item keys.
			if(!isInitializeDialog){
				InitializeCurrentGuildStatus();
			}else{
				txtGuildName.text = string.Format(Localization.Get("GuildDefaultNameLabel"), Global.UserService.OwnUser.nickname);
				txtDescription.text = string.Empty;
				txtSlogan.text = string.Empty;
			}

			// Requires the current panel to be a QuestTopPanelController.
			yield return CoroutineWrapper.BeginCoroutine( ((Quest.QuestTopPanelController)Global.SceneManager.GetCurrentPanel()).LoadCustomBG("omm000057", Localization.Get("GuildBGText"), this), null );
		}

        /// <summary>
        /// アンロード
        /// </summary>
		public override IEnumerator OnUnload () {
			((Quest.QuestTopPanelController)Global.SceneManager.GetCurrentPanel()).HideCustomBG(this);
			yield return CoroutineWrapper.BeginCoroutine(base.OnUnload(), null);
		}
		#endregion

		#region UI events
        /// <summary>
        /// GuildInfoを初期化する。
        /// </summary>
		void InitializeCurrentGuildStatus(){
			// Copies each text into both the display TextView and the UIInput, so the input opens
			// with the current value.
			var guild = Global.UserService.OwnGuild;

			txtDescription.text = guild.description;
			inputDescription.value = guild.description;

			txtSlogan.text = guild.slogan;
			inputSlogan.value = guild.slogan;

			// Ints become strings to match the item keys added by InitializeComboBox.
			dateComboBox.value = guild.active_day.ToString();
			timeComboBox.value = guild.active_time.ToString();


			// Index i fills box i, so member_type and characteristic must not hold more entries
			// than there are boxes.
			for(int i = 0; i < guild.member_type.Length; i++)
				memberComboBoxis[i].value = guild.member_type[i].ToString();

			for(int i = 0; i < guild.characteristic.Length; i++)
				featureComboBoxis[i].value = guild.characteristic[i].ToString();

			approvalComboBox.value = guild.join_condition.ToString();
			// recommend true maps to "1" and false maps to "2".
			recommendComboBox.value = guild.recommend?"1":"2";
		}

        /// <summary>
        /// プルダウンリストの値を初期化する。
        /// </summary>
        /// <param name="target">プルダウンリスト</param>
        /// <param name="info">値のリスト</param>
        /// <param name="hasDefault">デフォルトのアイテムが存在するかどうか</param>
        /// <param name="defaultValue">デフォルト値</param>
		void InitializeComboBox(ComboBox target, Dictionary<int, string> info, bool hasDefault = false, string defaultValue = ""){
			target.Clear();

			// Without a default, a "none" placeholder is added and selected; with one,
			// defaultValue is selected instead.
			if(!hasDefault)
				target.AddItem("none", "------");

			foreach(var a in info)
				target.AddItem(a.Key.ToString(), a.Value);

			target.value = hasDefault?defaultValue:"none";
			target.Init();
			// Includes inactive children. Each UIDragScrollView is pointed at the UIScrollView two
			// parents above it, so drags over the box's items go to that scroll view.
			foreach(var a in target.GetComponentsInChildren<UIDragScrollView>(true)){
				a.scrollView = a.transform.parent.parent.GetComponent<UIScrollView>();
			}
		}

        /// <summary>
        /// ギルド変更のボタンイベント
        /// ギルドの情報を更新する
        /// 
        /// 更新できない場合は、ギルド情報変更エラーダイアログを表示する。
        /// </summary>
		public IEnumerator OnClickChangeNameButton () {
			var hasError = false;
			// Lengths are measured after trimming and removing newlines; for example, "abc\n"
			// counts as 3.
			string guildDescription = txtDescription.text.Trim().Replace("\n", string.Empty);
			string guildSlogan = txtSlogan.text.Trim().Replace("\n", string.Empty);

			var errorList = new List<string>();

			if(isInitializeDialog){
				string guildName = txtGuildName.text.Trim();
				// The name must be 1 to 10 characters after trimming, and it is only checked when
				// creating a guild.
				if(guildName.Length == 0 || guildName.Length > 10){
					hasError = true;
					errorList.Add(Localization.Get("GuildInvalidNameErrorMessage"));
				}
			}
			// The description and the slogan must each be 1 to 126 characters.
			if(guildDescription.Length == 0 || guildDescription.Length > 126){
				hasError = true;
				errorList.Add(Localization.Get("GuildInvalidDescriptionErrorMessage"));
			}
			if(guildSlogan.Length == 0 || guildSlogan.Length > 126){
				hasError = true;
				errorList.Add(Localization.Get("GuildInvalidSloganErrorMessage"));
			}
			if(dateComboBox.value == "none"){
				hasError = true;
				errorList.Add(Localization.Get("GuildNoActiveDateErrorMessage"));
			}
			if(timeComboBox.value == "none"){
				hasError = true;
				errorList.Add(Localization.Get("GuildNoActiveTimeErrorMessage"));
			}
			// At least one member box and one feature box must hold a value other than "none".
			if(!memberComboBoxis.Select(a=>a.value).Any(a=>a!="none")){
				hasError = true;
				errorList.Add(Localization.Get("GuildNoMemberErrorMessage"));
			}
			if(!featureComboBoxis.Select(a=>a.value).Any(a=>a!="none")){
				hasError = true;
				errorList.Add(Localization.Get("GuildNoCharacterinsticErrorMessage"));
			}

			// All messages are joined with newlines into one error dialog, and the method stops
			// without sending a request.
			if(hasError){
				yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.GuildSettingErrorDialog, ControllerRequest.Create("errorText", string.Join("\n", errorList.ToArray()))), null);
				yield break;
			}

			var service = Global.GuildService;
			if(isInitializeDialog){
				// The texts are sent trimmed but with their newlines kept; only the length checks
				// ignore newlines. "none" entries are dropped from the member and feature arrays.
				yield return CoroutineWrapper.BeginCoroutine(service.RequestInitializeGuild(
					txtGuildName.text      .Trim(),
					txtDescription.text    .Trim(),
					txtSlogan.text         .Trim(),
					dateComboBox.value,
					timeComboBox.value,
					memberComboBoxis.Select(a=>a.value).Where(a=>a!="none").ToArray(),
					featureComboBoxis.Select(a=>a.value).Where(a=>a!="none").ToArray(),
					approvalComboBox.value,
					recommendComboBox.value
                ), null);
			}else{
				yield return CoroutineWrapper.BeginCoroutine(service.RequestSettingGuild(
					txtDescription.text.Trim(),
					txtSlogan.text     .Trim(),
					dateComboBox.value,
					timeComboBox.value,
					memberComboBoxis.Select(a=>a.value).Where(a=>a!="none").ToArray(),
					featureComboBoxis.Select(a=>a.value).Where(a=>a!="none").ToArray(),
					approvalComboBox.value,
					recommendComboBox.value
                ), null);
				// If a GuildTopDialog is open, it is rebuilt from the updated OwnGuild.
				var guildTopDialog = Global.SceneManager.FindDialog(Util.SceneManager.Prefabs.GuildTopDialog) as GuildTopDialogController;
				if(guildTopDialog){
					guildTopDialog.InitializeGuildStatus(Global.UserService.OwnGuild);
				}
			}

			// Read after the request, so a newly created guild's name is used in the confirmation.
			var guild = Global.UserService.OwnGuild;

			Global.SceneManager.CloseDialog(this);

			// In create mode the localized text is formatted with the guild name.
			string regist_text = (isInitializeDialog) ? string.Format(Localization.Get("GuildRegistText"), guild.name) : "GuildUpdateSettingText";

			yield return CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog(regist_text, "OK", null, true, false), null);
		}
		#endregion
	}
}
