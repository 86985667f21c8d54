/*
 * Shows a short-lived popup above an equipment icon that lists the artifact's synthesize slots and
 * its name with a "+N" count. OnLoad places the panel one depth above the icon slider, calls Init,
 * and sets OnClose as the close callback. Init fills the text, sizes the background, positions the
 * popup and keeps it inside the target widget horizontally. It then starts a fade that closes the
 * dialog; OnClose kills that tween if the dialog is closed first.
 */
using System.Collections;
using App.Model.Artifact;
using App.Util;
using App.View;
using App.View.Common;
using App.View.Status;
using Holoville.HOTween;
using UnityEngine;

namespace App.Controller.Status
{
    public class SynthesizeDetailedConfirmController : DialogController
    {
        /// <summary>
        /// 背景
        /// </summary>
        [UnityEngine.SerializeField]
        private UISprite background;

        /// <summary>
        /// アーティファクトの名前
        /// </summary>
        [UnityEngine.SerializeField]
        private App.View.Common.TextView name;

        /// <summary>
        /// アーティファクトの説明
        /// </summary>
        [UnityEngine.SerializeField]
        private App.View.Common.TextView description;

        [UnityEngine.SerializeField]
        private App.View.IconSlider iconSlider;

        [UnityEngine.SerializeField]
        private UIWidget targetWidget;

        /// <summary>
        /// UIパネル
        /// </summary>
        private UIPanel panel;

        /// <summary>
        /// UIパネル
        /// </summary>
        private UIPanel panelIconSlider;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="request">リクエスト内容</param>
        /// <returns>null</returns>
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            var icon = request.Get<App.View.Status.EquipmentIconView>("icon");

            if (this.panel == null) {
                this.panel = this.gameObject.GetComponent<UIPanel>();
            }
            if (this.panelIconSlider == null) {
                this.panelIconSlider = this.iconSlider.GetComponent<UIPanel>();
            }
            // One depth above the icon slider's panel, so the popup draws in front of the slider.
            this.panel.depth = this.panelIconSlider.depth + 1;

            this.Init(icon);
            this.onCloseStart = OnClose;
            yield break;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init(EquipmentIconView icon)
        {
            var artifact = icon.GetArtifact();

            // 付与してるスキルの一覧を取得する
            // スキルIDが入っていない場合はそこで終了する
            var SkillMessages = new string[3];
            // Each synthesis entry becomes one line. The slot number is passed as {0}, so it
            // appears only if the localized label contains that placeholder.
            for (int i = 0; i < artifact.synthesis.Length; i++)
            {
                int skillId = artifact.synthesis[i];
                string SynthesizeText = Localization.Get("SynthesizeSkillLabel") + " : {1}";
                string SkillMessage;

                //スキル綜合 が 未取得の場合None表示
                if (skillId == 0)
                {
                    //Noneメッセージ取得
                    SkillMessage = string.Format(SynthesizeText, i + 1, Localization.Get("None_SetBonus"));
                }
                else
                {
                    var currentSkill = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.SkillCacher, App.Model.Master.Skill>.Instance().FindMasterFromID(skillId);
                    SkillMessage = string.Format(SynthesizeText, i + 1, currentSkill.description);
                }
                SkillMessages[i] = SkillMessage;
            }

            //スキルの説明設定
            this.description.text = string.Join("\n", SkillMessages);
            this.description.ResetAndUpdateAnchors();
            this.description.MakePixelPerfect();

            //付与済みの枠数を取得
            var emptySynthesizeSkillCount = System.Array.FindAll(artifact.synthesis, a => a > 0).Length;

            //武具名取得
            this.name.text = emptySynthesizeSkillCount > 0 ? string.Format("{0} +{1}", artifact.Master.GetNameForGender(artifact.GetGender()), emptySynthesizeSkillCount): artifact.Master.GetNameForGender(artifact.GetGender());
            this.name.ResetAndUpdateAnchors();
            this.name.MakePixelPerfect();

            //背景調整
            this.background.width = (this.name.width > this.description.width ? this.name.width : this.description.width) + 30;
            this.gameObject.transform.position = icon.transform.position;
            // The popup starts at the icon and shifts left by half its width, and up by half its
            // height plus half the slider background height, plus 10.
            this.gameObject.transform.localPosition += new Vector3(-this.background.width * 0.5f, (this.background.height + this.iconSlider.backgroundSprite.height) * 0.5f + 10, 0);
            // The horizontal bounds are the target's centre x plus or minus half its width. With
            // centre 0 and width 600, x is kept between -300 and 300 - background width.
            if (gameObject.transform.localPosition.x < targetWidget.transform.localPosition.x - targetWidget.width * 0.5f)
            {
                // 枠からはみ出ないように調整
                gameObject.transform.localPosition = new Vector3(targetWidget.transform.localPosition.x - targetWidget.width * 0.5f, gameObject.transform.localPosition.y, 0);
            }
            else if (gameObject.transform.localPosition.x + this.background.width > this.targetWidget.transform.localPosition.x + this.targetWidget.width * 0.5f)
            {
                // 枠からはみ出ないように調整
                gameObject.transform.localPosition = new Vector3(this.targetWidget.transform.localPosition.x + this.targetWidget.width * 0.5f - this.background.width, gameObject.transform.localPosition.y, 0);
            }


            // 表示した瞬間に消えてしまっていたため修正
            this.panel.alpha = 1;

            // フェードアウトアニメーションを開始
            // 表示開始時にアニメーションしてたらいったん止める
            if (HOTween.IsTweening(this.panel)) {
                // Any running fade is killed first so an older tween cannot close the popup right
                // after it reopens.
                HOTween.Kill(this.panel);
            }
            // The popup stays visible for 2 seconds, fades to 0 over 0.2 seconds, and then closes
            // itself.
            HOTween.To(this.panel, 0.2f, new TweenParms().Delay(2f).Prop("alpha", 0).OnComplete(() => {
                this.Close(true);
            }));
        }

        /// <summary>
        /// 閉じるときにアニメーションを止めておく
        /// </summary>
        public void OnClose()
        {
            // Killing the tween stops its OnComplete from calling Close again after the dialog is
            // already closing.
            if (HOTween.IsTweening(this.panel)) {
                HOTween.Kill(this.panel);
            }
        }
    }
}
