/*
 * Lays out TabChangeButton children as a row of overlapping tabs and orders their depths so the
 * selected tab is drawn above the background window and the others below it. GetTabs collects and
 * caches the buttons; ResetTabsPosition numbers, places and layers them, reusing the cache unless
 * it is empty.
 */
using System.Collections.Generic;
using System.Linq;
using App.View.Common.Button;
using UnityEngine;

namespace App.View.Common
{
    public class TabManager : ViewBase
    {
        [SerializeField] private UISprite background;
        [SerializeField] public int tabWidth = 100;
        [SerializeField] private int width = 100;
        [SerializeField] private int height = 100;
        [SerializeField] public int distance = -20;

        [SerializeField] public GameObject tabObject;      //NGUIのボタン用のオブジェクト
        [SerializeField] public GameObject backgroundWindow;
        [SerializeField] public GameObject lineWindow;

        [SerializeField] public int tabNumChildren;

        private List<GameObject> tabButtons;

        /// <summary>
        /// タブ
        /// </summary>
        public List<GameObject> GetTabs(List<int> skipIndexList = null, bool reAddForced = false)
        {
            // The cache is rebuilt when empty or when forced; skipIndexList is read only during a
            // rebuild.
            if (tabButtons == null || tabButtons.Count == 0 || reAddForced)
            {
                tabButtons = new List<GameObject>();

                // Inactive buttons are included, so skip indices count every button in hierarchy
                // order, shown or not.
                var buttonComponents = GetComponentsInChildren<TabChangeButton>(true);

                // DialogBase上のタブ要素をセット
                foreach (var com in buttonComponents.Select((obj, index) => new { obj, index }))
                {
                    var btn = com.obj;
                    var index = com.index;

                    // 一部表示させないタブがあったらActiveを切ってスキップ
                    if (skipIndexList != null && skipIndexList.Contains(index))
                    {
                        btn.gameObject.SetActive(false);
                        continue;
                    }

                    btn.gameObject.SetActive(true);
                    tabButtons.Add(btn.gameObject);
                }
            }

            return tabButtons;
        }

        /// <summary>
        /// 背景部(親背景)
        /// </summary>
        public UISprite Background
        {
            get { return background; }
        }

        /// <summary>
        /// 背景ラッパー部の横幅変更。変更される。
        /// </summary>
        public int Width
        {
            set
            {
                width = value;
                // Values of 0 or below are stored but not applied to the background.
                if (width > 0)
                {
                    background.width = value;
                }
            }
        }

        /// <summary>
        /// 背景ラッパー部の高さ変更。変更される。
        /// </summary>
        public int Height
        {
            set
            {
                height = value;
                background.height = value;
            }
        }

        /// <summary>
        /// 開いた時にselectedで開くタブを選択するためのリセット
        /// </summary>
        public void ResetTabButtons()
        {
            // Emptying the cache makes ResetTabsPosition collect again with no skip list, so tabs
            // skipped earlier are shown again.
            tabButtons = new List<GameObject>();
            ResetTabsPosition();
        }

        /// <summary>
        /// タブの位置調整
        /// </summary>
        public void ResetTabsPosition(int buttonIndex = 0, bool resetAnchor = true)
        {
            tabButtons = GetTabs();

            var startDepth = backgroundWindow.GetComponent<UIWidget>().depth;

            for (var i = 0; i < tabButtons.Count; i++)
            {
                var obj = tabButtons[i];
                var com = obj.GetComponent<TabChangeButton>();
                // tabIndex is the position among shown tabs, not the hierarchy index.
                com.tabIndex = i;

                if (resetAnchor)
                {
                    var collider = obj.GetComponent<BoxCollider>();
                    collider.size = new Vector3(tabWidth - 20, com.background.height);
                    collider.center = new Vector3(-10, 0);

                    // Each tab starts tabWidth + distance after the previous one; with 100 and -20
                    // the tabs span 16 to 116, 96 to 196 and 176 to 276, overlapping by 20.
                    com.background.leftAnchor.absolute = (i * (tabWidth + distance)) + 16;
                    com.background.rightAnchor.absolute = com.background.leftAnchor.absolute + tabWidth;
                }

                if (buttonIndex == i)
                {
                    // Example with 3 tabs: the selected tab gets 8, above the background window at
                    // 6 and the line at 7.
                    com.background.depth = (tabButtons.Count + 1) * 2;
                    backgroundWindow.GetComponent<UISprite>().color = com.background.GetComponent<UISprite>().color;
                }
                else
                {
                    // Other tabs go below the background window's depth as read before this loop,
                    // two apart, later tabs lower.
                    com.background.depth = startDepth - ((i + 1) * 2);
                }

                // Only the first tab gets true.
                com.SetLine(i == 0);
            }

            backgroundWindow.GetComponent<UISprite>().depth = tabButtons.Count * 2;
            lineWindow.GetComponent<UISprite>().depth = (tabButtons.Count * 2) + 1;
        }
    }
}
