/*
 * Shows a small popup with a battle command's name and description above its icon, kept
 * horizontally inside targetWidget, which fades out after two seconds and then closes. The command
 * controller either loads it with a commandIcon in the request, which runs OnLoad and then Init,
 * or calls Init directly while it is already open. skillId holds the skill on show, so a second
 * Init for the same skill closes the popup. OnClose, set as the close callback, stops the fade and
 * clears skillId.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;

using App.Model;
using App.Service;
using App.Util;
using App.View;
using App.View.Common;
using App.View.BattleCommand;
using App.Controller.Quest;

namespace App.Controller.BattleCommand
{
    public class BattleCommandConfirmController : DialogController
    {
        [SerializeField]
        private UISprite background;
        [SerializeField]
        private TextView name;
        [SerializeField]
        private TextView description;
        [SerializeField]
        private IconSlider iconSlider;
        [SerializeField]
        private UIWidget targetWidget;

        private int skillId;
        private UIPanel panel;
        private UIPanel panelIconSlider;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            var commandIcon = request.Get<GameObject>("commandIcon");

            if (panel == null)
            {
                panel = gameObject.GetComponent<UIPanel>();
            }
            if (panelIconSlider == null)
            {
                panelIconSlider = iconSlider.GetComponent<UIPanel>();
            }
            // Gives this panel a depth one above the icon slider's panel, so the popup draws over
            // the slider icons.
            panel.depth = panelIconSlider.depth + 1;
            if (commandIcon != null)
            {
                Init(commandIcon);
            }
            onCloseStart = OnClose;
            yield break;
        }
        public void Init(GameObject commandIcon)
        {
            gameObject.transform.position = commandIcon.transform.position;
            // Lifts the popup by half its height plus half the slider background plus 10; e.g.
            // heights 100 and 80 give (100 + 80) * 0.5 + 10 = 100 units up.
            gameObject.transform.localPosition += new Vector3(0, (background.height + iconSlider.backgroundSprite.height) * 0.5f + 10, 0);
            // Clamps horizontally. If the popup's left edge would pass targetWidget's left edge,
            // the two left edges are aligned. Otherwise, if the right edge would pass, the two
            // right edges are aligned.
            if (gameObject.transform.localPosition.x - background.width * 0.5f < targetWidget.transform.localPosition.x - targetWidget.width * 0.5f)
            {
                gameObject.transform.localPosition = new Vector3(background.width * 0.5f + targetWidget.transform.localPosition.x - targetWidget.width * 0.5f, gameObject.transform.localPosition.y, 0);
            }
            else if (gameObject.transform.localPosition.x + background.width * 0.5f > targetWidget.transform.localPosition.x + targetWidget.width * 0.5f)
            {
                gameObject.transform.localPosition = new Vector3(targetWidget.transform.localPosition.x + targetWidget.width * 0.5f - background.width * 0.5f, gameObject.transform.localPosition.y, 0);
            }

            var skillChild = commandIcon.GetComponent<BattleCommandIconChildView>();
            var skill = skillChild.skill;
            // 同じスキルなら、閉じるだけ
            if (skillId == skill.id)
            {
                this.Close(true);
                return;
            }
            skillId = skill.id;
            name.text = skill.name;
            description.text = skill.description;
            panel.alpha = 1;
            if (HOTween.IsTweening(panel))
            {
                HOTween.Kill(panel);
            }

            // Fades alpha to 0 over 0.2 seconds after a 2 second delay, then closes. A running
            // fade is killed first, so showing another skill restarts the timer.
            HOTween.To(panel, 0.2f, new TweenParms()
                .Delay(2f)
                .Prop("alpha", 0, false)
                .OnComplete(() => Close(true)));
        }
        public void OnClose()
        {
            // アニメーションが終わってないなら中断させる
            if (HOTween.IsTweening(panel))
            {
                HOTween.Kill(panel);
            }
            // Cleared so that the next Init for any skill, including the one just shown, displays
            // it instead of closing.
            skillId = 0;
        }

        public void SetDescription(string str) {
            description.text = str;
        }
    }
}
