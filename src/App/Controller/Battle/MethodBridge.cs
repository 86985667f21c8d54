/*
 * Gives animation events methods to call by name, which forward to QuestProcessWrap to hide the
 * HUD or enable the skill command.
 */
using UnityEngine;
using App.View.Quest;
using Sy.Util;
using App.Model;
using App.Service;
using App.Util;
using App.Controller.Quest; 

namespace App.Controller.Battle
{
    /// <summary>
    /// アニメーションイベントのためのコールバック登録用
    /// </summary>
    public class MethodBridge : MonoBehaviour
    {
        private void HideHUD()
        {
            QuestProcessWrap.HideHUD();
        }
        private void EnableSkillCommand()
        {
            QuestProcessWrap.SetSkillCommandEnabled(true);
        }
    }
}
