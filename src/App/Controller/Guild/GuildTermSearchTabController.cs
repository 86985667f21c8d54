/*
 * Tab for searching guilds by conditions, with two panels: a conditions form and a results list.
 * Every load shows the form again. Only the first load fills the combo boxes from the
 * GuildInformation tables and sets up the member-count and level range sliders from the client
 * config. The search button starts SearchRoutine. It packs the slider ranges and the chosen combo
 * values into one GuildInformation request, waits for the guild service, then switches to the
 * results panel and lists the returned guilds. isInitialized keeps the user's earlier selections
 * across loads.
 */
using System.Collections;
using System.Collections.Generic;
using App.Util;
using System.Linq;
using App.View;
using App.View.Common;
using App.Model.Master;
using BattleServer.Shared.Logic;
using App.Service;
using App.Model;
using UnityEngine;

namespace App.Controller.Guild{
    /// <summary>
    /// ギルド加入／募集タブ画面
    /// </summary>
	public class GuildTermSearchTabController : TabController
    {
        /// <summary>
        /// ギルド検索結果リスト
        /// </summary>
        [SerializeField]
		App.View.Common.ScrollView listView;

        /// <summary>
        /// メンバー数
        /// </summary>
        [SerializeField]
		App.View.Common.TextView memberNumText;

        /// <summary>
        /// レベルテキスト
        /// </summary>
        [SerializeField]
		App.View.Common.TextView levelText;

        /// <summary>
        /// 活動時間プルダウンlist
        /// </summary>
        [SerializeField]
		App.View.ComboBox dateComboBox;

        /// <summary>
        /// 活動時間プルダウンlist
        /// </summary>
        [SerializeField]
		App.View.ComboBox timeComboBox;

        /// <summary>
        /// メンバー数プルダウンlist group
        /// </summary>
        [SerializeField]
		App.View.ComboBox[] memberComboBoxis;

        /// <summary>
        /// ギルドの特徴プルダウンlist group
        /// </summary>
        [SerializeField]
		App.View.ComboBox[] featureComboBoxis;

        /// <summary>
        /// メンバー数検索RangeSlider
        /// </summary>
        [SerializeField]
		RangeSliderController rangeSlider;

        /// <summary>
        /// レベル検索RangeSlider
        /// </summary>
        [SerializeField]
		RangeSliderController levelRangeSlider;

        /// <summary>
        /// 条件入力画面object
        /// </summary>
        [SerializeField]
		UnityEngine.GameObject terms;

        /// <summary>
        /// 検索結果object
        /// </summary>
        [SerializeField]
		UnityEngine.GameObject result;

        /// <summary>
        /// 初期化しているかどうか
        /// </summary>
		bool isInitialized = false;

        /// <summary>
        /// ローディング
        /// </summary>
        /// <param name="request"><see cref="DialogController.Load"/>に渡されたリクエスト</param>
		public override IEnumerator OnLoad(ControllerRequest request){
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), null);

			// Each load comes back to the conditions form, even if the last visit ended on the
			// results list.
			terms.SetActive(true);
			result.SetActive(false);

			// The setup below runs once per controller instance, so later loads keep the previous
			// combo selections and slider ranges.
			if(!isInitialized){
				InitializeComboBox(dateComboBox, GuildInformation.activeDate);
				InitializeComboBox(timeComboBox, GuildInformation.activeTime);

				foreach(var a in memberComboBoxis)
					InitializeComboBox(a, GuildInformation.member);

				foreach(var a in featureComboBoxis){
					InitializeComboBox(a, GuildInformation.feature);
					// Only the feature boxes are switched to the UpArrow type, and this happens
					// after their items are filled.
					a.SetType(ComboBox.ComboBoxType.UpArrow);
				}

				// Both the limits and the current result start at the full range 1 to
				// maxMemberNumber; with a max of 30 the label reads "1〜30".
				rangeSlider.minNumber = 1;
				rangeSlider.resultMinValue = 1;
				rangeSlider.maxNumber = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.guildConfig.maxMemberNumber;
				rangeSlider.resultMaxValue = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.guildConfig.maxMemberNumber;
				// Assigned as a method group, so the slider passes the updateMax flag itself when
				// it calls back during a drag.
				rangeSlider.onDraggingAction = UpdateSliderValue;

				levelRangeSlider.minNumber = 1;
				levelRangeSlider.resultMinValue = 1;
				levelRangeSlider.maxNumber = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.guildConfig.maxGuildLevel;
				levelRangeSlider.resultMaxValue = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.guildConfig.maxGuildLevel;
				levelRangeSlider.onDraggingAction = UpdateLevelSliderValue;

				// Called once here so that both labels show the starting range before any drag
				// happens.
				UpdateSliderValue();
				UpdateLevelSliderValue();

				isInitialized = true;
			}
		}

        /// <summary>
        /// MEMBER数のRANGE Sliderの値を更新する
        /// </summary>
        /// <param name="updateMax">最大値を更新する場合は［真］、そうでない場合は［偽］</param>
        public void UpdateSliderValue(bool updateMax = true){
			// The slider recomputes its result values first, and the label is then built from
			// them, so the order matters.
			rangeSlider.UpdateSliderValue(updateMax);
			memberNumText.text = string.Format("{0}〜{1}", rangeSlider.resultMinValue, rangeSlider.resultMaxValue);
		}
        /// <summary>
        /// レベルのRange Sliderの値を更新する
        /// </summary>
        /// <param name="updateMax">最大値を更新する場合は［真］、そうでない場合は［偽］</param>
		public void UpdateLevelSliderValue(bool updateMax = true){
			levelRangeSlider.UpdateSliderValue(updateMax);
			levelText.text = string.Format("{0}〜{1}", levelRangeSlider.resultMinValue, levelRangeSlider.resultMaxValue);
		}

        /// <summary>
        /// プルダウンリストの値を初期化する
        /// 
        /// 最初に「-----」アイテムを追加し、valueを「none」で初期化する
        /// その後指定した<paramref name="infomation"/>に定義されている値をアイテムリストに追加する
        /// </summary>
        /// <param name="target">プルダウンリスト</param>
        /// <param name="infomation">追加したいアイテムのリスト</param>
        private void InitializeComboBox(ComboBox target, Dictionary<int, string> infomation){
			// Clearing first stops a repeated call from adding the same items twice.
			target.Clear();
			// "none" is a sentinel for "not chosen"; SearchRoutine drops it from the member and
			// feature arrays.
			target.AddItem("none", "------");
			foreach(var a in infomation)
				target.AddItem(a.Key.ToString(), a.Value);
			target.value = "none";
			target.Init();
		}

        /// <summary>
        /// 検索ボタンをクリックする。
        /// </summary>
		public void OnClickSearchButton () {
			// Started without waiting, so the button handler returns at once.
			CoroutineWrapper.BeginCoroutine(SearchRoutine(), null);
		}

        /// <summary>
        /// ギルド検索のコルーチン
        /// </summary>
        /// <returns>コルーチン</returns>
		IEnumerator SearchRoutine(){
			// The slider values are sent as strings. active_day and active_time are sent as they
			// are, which can be "none". members and characterristic drop every "none", so they
			// become empty arrays when nothing is picked.
			yield return CoroutineWrapper.BeginCoroutine(Global.GuildService.RequestGuildSearch(
				new GuildInformation{
					min_member_num = rangeSlider.resultMinValue.ToString(),
					max_member_num = rangeSlider.resultMaxValue.ToString(),
					min_level = levelRangeSlider.resultMinValue.ToString(),
					max_level = levelRangeSlider.resultMaxValue.ToString(),
					active_day = dateComboBox.value,
					active_time = timeComboBox.value,
					members = memberComboBoxis.Select(a=>a.value).Where(a=>a!="none").ToArray(),
					characterristic = featureComboBoxis.Select(a=>a.value).Where(a=>a!="none").ToArray(),
				}
			), null);

			// The panels switch only after the search request coroutine has finished.
			terms.SetActive(false);
			result.SetActive(true);

			var service = Global.GuildService;

			// Each search result is projected to its guild model for the list.
			listView.UpdateView(service.responseGuildSearchList.Select(a=>a.guild).ToArray(), false);
			// The flag is true when the search returned zero guilds.
			Dispatcher.Set("noGuildList", service.responseGuildSearchList.Length == 0);
			yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync(), null);

			listView.ResetPosition();
		}
	}
}
