/*
 * Guild dialogs and lookup tables. OrganizeGuildDialogController shows the guild creation
 * conditions already held by the guild service: the description, the lupi cost and whether the
 * mission condition is met. Its button is enabled only when the status is "open" and the user has
 * enough lupi. SearchGuildDialogController runs its tab change button after loading. Both dialogs,
 * after the base load, ask the current quest top panel for a custom background and hide it again
 * on unload. GuildInformation holds guild settings as strings, plus static dictionaries that map
 * numeric codes to localized labels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Util;
using App.View.Common;

namespace App {
    namespace Controller {
        namespace Guild {
            public class OrganizeGuildDialogController : DialogController {
                // 説明テキスト
                [SerializeField]
                private TextView descriptionTextView;

                // 必要ルピー
                [SerializeField]
                private TextView needLupiTextView;

                // ギルドミッション進行度
                [SerializeField]
                private TextView missionDegree;

                [SerializeField]
                private View.Common.Button.ButtonBase button;

                public override IEnumerator OnLoad(ControllerRequest request) {
                    // Reads the condition cached on the global guild service; no request is made
                    // here.
                    Service.GuildService.ResponseGuildCreateCondition conditon = Global.GuildService.responseGuildCreateCondition;

                    descriptionTextView.text = conditon.description;
                    needLupiTextView.text = conditon.lupi.ToString();
                    string orange = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.GaugeOrange1));
                    string dimGray = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.DimGray));
                    // Progress shows as 1/1 when the status is "open" and 0/1 otherwise, with the
                    // count in orange and the "/1" in dim gray using NGUI color tags.
                    missionDegree.text = string.Format("[{0}]{1}[-][{2}]/{3}[-]", orange, conditon.status == "open" ? 1 : 0, dimGray, 1);

                    // Both conditions must hold; status "open" with 500 lupi against a cost of
                    // 1000 leaves the button disabled.
                    button.buttonEnabled = conditon.status == "open" && Global.UserService.OwnUser.lupi >= conditon.lupi;

                    yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));

                    Controller.Quest.QuestTopPanelController panel = Global.SceneManager.GetCurrentPanel() as Controller.Quest.QuestTopPanelController;
                    // This dialog is passed both here and to HideCustomBG in OnUnload, pairing the
                    // background load with its removal.
                    yield return CoroutineWrapper.BeginCoroutine(panel.LoadCustomBG("omm000057", Localization.Get("GuildBGText"), this));
                }

                public override IEnumerator OnUnload() {
                    Controller.Quest.QuestTopPanelController panel = Global.SceneManager.GetCurrentPanel() as Controller.Quest.QuestTopPanelController;
                    panel.HideCustomBG(this);

                    yield return CoroutineWrapper.BeginCoroutine(base.OnUnload());
                }
            }

            // ギルド情報クラス
            public class GuildInformation {

                /// <summary>
                /// Member counts and levels are kept as strings, not numbers.
                /// </summary>
                public string min_member_num;
                public string max_member_num;

                public string min_level;
                public string max_level;

                public string active_day;

                public string active_time;

                public System.String[] members;

                public System.String[] characterristic;

                /// <summary>
                /// The static dictionaries below are filled by Localization.Get once, when the type
                /// initializes, so their labels stay in the language active at that time.
                /// </summary>
                public GuildInformation() { }


                // 活動日のマスター辞書
                public static Dictionary<int, string> activeDate = new Dictionary<int, string>()
                {
                    { 1, Localization.Get("GuildActiveDayEveryDay") },
                    { 2, Localization.Get("GuildActiveDayWeekDay") },
                    { 3, Localization.Get("GuildActiveDayWeekEnd") }
                };

                // 活動時間のマスター辞書
                public static Dictionary<int, string> activeTime = new Dictionary<int, string>()
                {
                    { 1, Localization.Get("GuildActiveTimeEveryTime") },
                    { 2, Localization.Get("GuildActiveTimeMorning") },
                    { 3, Localization.Get("GuildActiveTimeAfternoon") },
                    { 4, Localization.Get("GuildActiveTimeNight") }
                };

                // 募集対象者のマスター辞書
                public static Dictionary<int, string> member = new Dictionary<int, string>()
                {
                    { 1, Localization.Get("GuildMemberEveryOne") },
                    { 2, Localization.Get("GuildMemberStudent") },
                    { 3, Localization.Get("GuildMemberSociety") },
                    { 4, Localization.Get("GuildMemberHousewife") },
                };

                // ギルドの特徴のマスター辞書
                public static Dictionary<int, string> feature = new Dictionary<int, string>()
                {
                    { 1, Localization.Get("GuildMemberChillIn") },
                    { 2, Localization.Get("GuildMemberLoveChat") },
                    { 3, Localization.Get("GuildMemberAllOK") },
                    { 4, Localization.Get("GuildMemberBeginnersWelcome") },
                    { 5, Localization.Get("GuildMemberSkilledWelcome") },
                    { 6, Localization.Get("GuildMemberSoloPlay") },
                    { 7, Localization.Get("GuildMemberEvent") },
                    { 8, Localization.Get("GuildMemberNoChat") }
                };

                // 承認制かどうかのマスター辞書
                public static Dictionary<int, string> approval = new Dictionary<int, string>()
                {
                    { 1, Localization.Get("GuildApproval") },
                    { 2, Localization.Get("GuildNotApproval") }
                };

                // 一覧の検索に出現するかどうかのマスター辞書
                public static Dictionary<int, string> recommend = new Dictionary<int, string>()
                {
                    { 1, Localization.Get("GuildShowRecommend") },
                    { 2, Localization.Get("GuildNotShowRecommend") }
                };
            }

            // ギルド一覧を表示するためのダイアログ
            public class SearchGuildDialogController : DialogController {
                // タブ切り替え用クラス
                [SerializeField]
                private View.Common.Button.TabChangeButton tabChangeButton;

                /// <summary>
                /// Cached at load so OnUnload hides the background on the same panel even if the
                /// current panel has changed; it is null when the current panel is not a quest top
                /// panel.
                /// </summary>
                private Controller.Quest.QuestTopPanelController panel;

                public override IEnumerator OnLoad(ControllerRequest request) {
                    this.panel = Global.SceneManager.GetCurrentPanel() as Controller.Quest.QuestTopPanelController;
                    yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));

                    // Runs the tab button's click handler without its sound effect, after the base
                    // load has finished.
                    tabChangeButton.OnClickWithoutSE();

                    // The background is requested only when a quest top panel was found.
                    if (this.panel != null) {
                        yield return CoroutineWrapper.BeginCoroutine(panel.LoadCustomBG("omm000057", Localization.Get("GuildBGText"), this));
                    }
                }

                public override IEnumerator OnUnload() {
                    if (this.panel != null) {
                        this.panel.HideCustomBG(this);
                    }

                    yield return CoroutineWrapper.BeginCoroutine(base.OnUnload());
                }
            }
        }
    }
}
