/*
 * Styles a row of tab sprites around a frame so that one tab looks active. Start selects the first
 * tab. A click turns the clicked sprite into its index and restyles every tab. Only when the
 * active tab actually changes does it send eventName with that index to eventHandler through
 * SendMessage.
 */
using System;
using App.Service;
using App.View;
using UnityEngine;

/// <summary>
/// Tabウィジェットの数字指定時にバグらないために別なclassに。
/// </summary>
namespace App.Controller.Quest
{
    public class InvitePartyMemberTabGroup : MonoBehaviour
    {
        [SerializeField]
        private App.View.Common.SpriteView sprFrame;
        [SerializeField]
        private Tab[] tabs;

        [SerializeField]
        private int activeAbsolute;

        [SerializeField]
        private GameObject eventHandler;

        [SerializeField]
        private Color activeColor = Color.white;

        [SerializeField]
        private Color inactiveColor = Color.gray;

        [SerializeField]
        private int inactiveAbsolute = -10;

        [SerializeField]
        private string eventName = "OnChangeTab";

        /// <summary>
        /// -1 means no tab is active yet, so the ChangeTab(0) call from Start is never ignored.
        /// </summary>
        private int activeTabIndex = -1;

        private void Start()
        {
            ChangeTab(0);
        }

        public void ClickTabButton(App.View.Common.SpriteView sprButton)
        {
            // A sprite that is not in tabs gives -1, which marks every tab inactive.
            var tabIndex = Array.FindIndex(tabs, a => a.sprButton == sprButton);
            if (!ChangeTab(tabIndex)) return;
            if (eventHandler != null)
            {
                eventHandler.SendMessage(eventName, tabIndex);
            }
        }

        public bool ChangeTab(int index)
        {
            // Choosing the current tab again returns false, so no event is sent.
            if (index == activeTabIndex) return false;
            activeTabIndex = index;
            for (var i = 0; i < tabs.Length; i++) TabActive(i, i == activeTabIndex);
            return true;
        }

        private void TabActive(int index, bool active)
        {
            var tab = tabs[index];
            if (active)
            {
                // The active tab is drawn one step above the frame and inactive tabs one step
                // below; a frame depth of 10 gives 11 and 9. The top anchor offset also switches
                // between activeAbsolute and inactiveAbsolute, which defaults to -10.
                tab.sprButton.depth = sprFrame.depth + 1;
                tab.txtTitle.color = activeColor;
                tab.sprButton.topAnchor.absolute = activeAbsolute;
            }
            else
            {
                tab.sprButton.depth = sprFrame.depth - 1;
                tab.txtTitle.color = inactiveColor;
                tab.sprButton.topAnchor.absolute = inactiveAbsolute;
            }
        }

        [Serializable]
        private class Tab
        {
            public View.Common.SpriteView sprButton;
            public View.Common.TextView txtTitle;
        }
    }
}
