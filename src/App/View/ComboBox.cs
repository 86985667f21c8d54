/*
 * Drop-down selector: a title row shows the selected item, and clicking it opens a list of all
 * items inside a scroll view. The value setter looks items up in the item list, updates the title
 * row and starts changeEvent, while adding or removing items enables the title button only when
 * there is more than one item. Opening the list marks the selected row, UpdateDropList works out
 * the target height and direction, and AnimationStart records a real-time start so Update can grow
 * the list background frame by frame. Clicking a row picks it and closes the list; the open,
 * change and close events are coroutine factories started through CoroutineWrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Util;
using App.View.Common;

namespace App.View
{
    /// <summary>
    /// コンボボックス.
    /// </summary>
    public class ComboBox : ViewBase
    {
        /// <summary>
        /// コンボボックスの種類.
        /// </summary>
        public enum ComboBoxType
        {
            /// <summary>
            /// With None, Awake leaves the serialized dropDown setting as it is; DownArrow forces
            /// the list to drop down and UpArrow forces it to open upward.
            /// </summary>
            None = 0,
            UpArrow,
            DownArrow
        }

        /// <summary>
        /// Each event is a function that returns a coroutine; it is called anew and started each
        /// time the event fires.
        /// </summary>
        public Func<IEnumerator> changeEvent;
        public Func<IEnumerator> openEvent;
        public Func<IEnumerator> closeEvent;
        [SerializeField] private GameObject dropList;
        [SerializeField] private UISprite dropListBackground;
        [SerializeField] private UISprite itemBackground;
        [SerializeField] public UIPanel scrollViewPanel;
        [SerializeField] private GameObject titleObj;
        [SerializeField] public ComboBoxType type;
        /// <summary>
        /// Cap in pixels on the open list's height, compared in UpdateDropList with row height
        /// times the number of visible rows.
        /// </summary>
        [SerializeField] public int maxListHeight = 250;
        /// <summary>
        /// Largest number of rows shown before the list stops growing.
        /// </summary>
        [SerializeField] public int maxListNumber = 5;
        [SerializeField] private bool dropDown = true;   // 下にドロップ

        private UIGrid uiGrid;
        private ComboBoxChildView titleItem;
        private ScrollView scrollView;
        private Common.Button.ButtonBase labelButton;

        private List<ComboBoxItem> items = new List<ComboBoxItem>();
        /// <summary>
        /// Length in seconds of the list slide; animationEnabled switches it between 0.3 and 0.
        /// </summary>
        private float durations = 0.3f;
        /// <summary>
        /// Recomputed in UpdateDropList so the background grows at a rate in step with the list.
        /// </summary>
        private float backgroundDurations = 1.0f;
        private bool running;       // アニメーション中フラグ
        private bool backgroundRunning;  // 背景のアニメーション中フラグ
        /// <summary>
        /// toY and beginY are the grid's end and start Y; toHeight is the background's target
        /// height and is negative when the list opens upward.
        /// </summary>
        private float toY;      // Y位置変更変数
        private float toHeight; // 高さ変更値
        private float beginY;
        /// <summary>
        /// RealTime.time at AnimationStart; both tweens measure elapsed time from it.
        /// </summary>
        private float beginTime;    // アニメーション開始時刻保存
        
        private void Awake()
        {
            titleItem = this.titleObj.GetComponent<ComboBoxChildView>();
            labelButton = this.titleObj.GetComponent<Common.Button.ButtonBase>();

            dropList.SetActive(false);
            // Takes the first UIGrid under the scroll panel and the first ScrollView under that
            // grid, inactive ones included; if none is found, the index throws.
            uiGrid = scrollViewPanel.GetComponentsInChildren<UIGrid>(true)[0];
            scrollView = uiGrid.GetComponentsInChildren<ScrollView>(true)[0];
            // Calls the scroll view's Awake directly, before this method continues.
            scrollView.Awake();
            // The drop list background takes the width of the item background.
            dropListBackground.width = itemBackground.width;
            items.Clear();
            titleItem.SetType(type);

            if(type == ComboBoxType.DownArrow)
            {
                dropDown = true;
            }
            else if(type == ComboBoxType.UpArrow)
            {
                dropDown = false;
            }
        }

        public bool animationEnabled
        {
            set
            {
                // With 0, TweenList ends on its first update, and backgroundDurations, which is
                // derived from durations, also becomes 0.
                durations = value ? 0.3f : 0f;
            }
        }

        public void SetType(ComboBoxType type)
        {
            // Only the field and the title view change; dropDown keeps whatever Awake chose.
            this.type = type;

            var comboBoxChildView = this.titleObj.GetComponent<ComboBoxChildView>();
            comboBoxChildView.SetType(this.type);
        }

        /// <summary>
        /// 選択中の要素を取得する.
        /// </summary>
        public ComboBoxItem currentItem
        {
            get
            {
                // The selection lives in the title row's item, which is null before anything is
                // chosen.
                return titleItem.item;
            }
        }

        public int GetItemCount()
        {
            return this.items.Count;
        }

        #region Value.
        /// <summary>
        /// 選択中の値を変更する.
        /// </summary>
        public string value
        {
            get
            {
                // Returns an empty string when nothing is selected.
                if (titleItem.item == null)
                {
                    return string.Empty;
                }
                else
                {
                    return titleItem.item.value;
                }
            }
            set
            {
                // Setting the current value again, or a value that is not in the list, changes
                // nothing and fires no changeEvent; for example, with items a and b and a
                // selected, setting b updates the title and starts changeEvent, while setting c
                // does nothing.
                if (titleItem.item != null && titleItem.item.value == value)
                {
                    return;
                }
                ComboBoxItem item = this.items.Find((a => a.value == value));
                if (item == null)
                {
                    return;
                }
                titleItem.UpdateWidget(item);
                if (changeEvent != null)
                {
                    CoroutineWrapper.BeginCoroutine(changeEvent());
                }
            } 
        }
        #endregion

        #region items.
        /// <summary>
        /// 要素を追加する.
        /// </summary>
        public void AddItems(List<ComboBoxItem> items)
        {
            foreach (var item in items)
            {
                AddItem(item);
            }
        }
        /// <summary>
        /// 要素を追加する.
        /// </summary>
        public void AddItems(Dictionary<string, string> items)
        {
            // Each key becomes an item's value and its dictionary value becomes the label, in the
            // dictionary's key enumeration order.
            foreach(var value in items.Keys)
            {
                ComboBoxItem item = new ComboBoxItem(value, items[value]);
                AddItem(item);
            }
        }
        
        /// <summary>
        /// 要素を追加する.
        /// </summary>
        public void AddItem(ComboBoxItem item)
        {
            // Duplicate values are not checked; lookups by value then find the first match.
            this.items.Add(item);
            // Recomputed after every change, so adding the second item enables the title button.
            ChangeLabelButton();
        }

        /// <summary>
        /// 要素を追加する.
        /// </summary>
        public void AddItem(string value, string label)
        {
            AddItem(new ComboBoxItem(value, label));
        }

        /// <summary>
        /// 要素を追加する.
        /// </summary>
        public void AddItem(string value, string lblLeft, string lblRight)
        {
            AddItem(new ComboBoxItem(value, lblLeft, lblRight));
        }

        /// <summary>
        /// 要素を削除する.
        /// </summary>
        public void RemoveItem(string value)
        {
            // Removes the first item with this value; with no match, Find returns null and
            // List.Remove leaves the list unchanged.
            this.items.Remove(this.items.Find((a => a.value == value)));
            ChangeLabelButton();
        }

        /// <summary>
        /// 要素を更新する.
        /// </summary>
        public void UpdateItem(string value, ComboBoxItem item)
        {
            ComboBoxItem prevItem = this.items.Find(a => a.value == value);
            if (prevItem != null)
            {
                // Replaced in place so the item keeps its position; with no match, nothing is
                // added.
                this.items[this.items.IndexOf(prevItem)] = item;
            }

            var comboBoxChildViewList = uiGrid.GetComponentsInChildren<ComboBoxChildView>(true);
            // Matches on the value each child view currently shows. If no child view matches,
            // comboBoxChildView is null and no row view is refreshed.
            var comboBoxChildView = Array.Find(comboBoxChildViewList, a => a.item.value == value);
            if (comboBoxChildView != null)
            {
                comboBoxChildView.UpdateWidget(item);
            }

            /* さらに、値も更新する */
            if (this.value == value)
            {
                // The title is refreshed only when the replaced value was the selected one, and it
                // then shows the new item, which need not carry the old value.
                this.titleItem.UpdateWidget(item);
            }
        }
        

        /// <summary>
        /// 全ての要素を削除する.
        /// </summary>
        public void Clear()
        {
            // Only the list is emptied; the title row keeps its item, so value still returns it.
            this.items.Clear();
            ChangeLabelButton();
        }

        #endregion

        public void SetClickable(bool value)
        {
            // Shows or hides the parent object, which takes the whole combo box and anything else
            // under that parent with it.
            gameObject.transform.parent.gameObject.SetActive(value);
        }

        public void UpdateLabelRight(string text)
        {
            this.labelButton.GetComponent<ComboBoxChildView>().UpdateLabelRight(text);
        }

        void ChangeLabelButton()
        {
            // The title button is enabled only with two or more items.
            this.labelButton.buttonEnabled = this.items.Count > 1;
        }

        public void Init()
        {
            scrollView.UpdateView(items, false, 0);
        }

        private void UpdateDropList()
        {
            // With cellHeight 50 and maxListNumber 5, three items give 150, which is under 250, so
            // toHeight is 152; eight items give 250, which is not under maxListHeight, so toHeight
            // is 250.
            int itemHeight = (int)uiGrid.cellHeight;
            int showItems = items.Count > maxListNumber ? maxListNumber : items.Count;

            // 最大数表示可能
            if (itemHeight * showItems < maxListHeight)
            {
                toHeight = dropListBackground.height = itemHeight * showItems + 2;
            }
            else
            {
                toHeight = maxListHeight;
            }

            // Background duration scales with the visible share of the full list: three items at
            // 0.3 seconds give 0.3 × 152 / 150 ≈ 0.304, and eight items give 0.3 × 250 / 400 ≈
            // 0.19.
            backgroundDurations = durations * toHeight / (itemHeight * items.Count);

            // The background then restarts at height 1 and TweenBackground grows it toward
            // toHeight; the clip region set below starts just as small.
            dropListBackground.height = 1;

            scrollViewPanel.baseClipRegion = new Vector4(0, - dropListBackground.height * 0.5f - 1, itemBackground.width, dropListBackground.height + 2);
            // When dropping down, the grid's start and end Y are both 0, and the background is
            // placed half a row above the list origin.
            if (dropDown)
            {
                toY = 0;
                this.dropList.transform.localPosition = Vector3.zero;
                beginY = 0;

                this.dropListBackground.transform.localPosition = new Vector3 (
                    this.dropListBackground.transform.localPosition.x, 
                    uiGrid.cellHeight * 0.5f,
                    0);
            }
            else
            {
                // When opening upward, the grid runs from one row up to (count − 1) rows up, for
                // example from 50 to 150 with four items of 50, and toHeight is negated so
                // TweenBackground takes its upward branch.
                this.dropList.transform.localPosition = new Vector4(0, dropListBackground.height - itemHeight, 0);
                beginY = uiGrid.cellHeight;
                toY = items.Count * uiGrid.cellHeight - uiGrid.cellHeight;
                toHeight *= -1f;

                this.dropListBackground.transform.localPosition = new Vector3(
                    this.dropListBackground.transform.localPosition.x,
                    -uiGrid.cellHeight * 0.5f + dropListBackground.height,
                    0);
            }

            AnimationStart();
        }

        /// <summary>
        /// ボタンのアニメーション開始
        /// </summary>
        public void AnimationStart()
        {
            // Puts the grid at its start Y, stamps the start time and raises both flags; calling
            // Update directly applies the first frame at once instead of waiting for the next
            // frame.
            uiGrid.transform.localPosition = new Vector4(0, beginY, 0);
            beginTime = RealTime.time;
            running = true;
            backgroundRunning = true;
            Update();
        }

        /// <summary>
        /// ボタンのクリック動作
        /// </summary>
        public void OnClick(GameObject child)
        {
            // While the list is open, any click is handled as picking child's item; otherwise the
            // list opens and the title row is hidden.
            if (dropList.activeSelf)
            {
                OnChange(child);
            }
            else
            {
                dropList.SetActive(true);
                titleObj.SetActive(false);
                if (openEvent != null)
                {
                    CoroutineWrapper.BeginCoroutine(openEvent());
                }
                // Row marking runs as a coroutine because it may wait several frames for rows; the
                // list is activated first so its rows can be found.
                CoroutineWrapper.BeginCoroutine(ChangeChildStatus());
                UpdateDropList();
            }
        }

        private IEnumerator ChangeChildStatus()
        {
            // With no items there are no rows to wait for, so it stops at once.
            if (items.Count == 0)
            {
                yield break;
            }

            ComboBoxChildView[] childList;
            do
            {
                // Without the include-inactive flag, only active rows are found; the search
                // retries once per frame until at least one row exists.
                childList = uiGrid.GetComponentsInChildren<ComboBoxChildView>();
                yield return 0;
            } while (childList.Length == 0);

            foreach (var childView in childList)
            {
                childView.SetType(ComboBoxType.None);
                var button = childView.GetComponentInChildren<Common.Button.ButtonBase>();
                // The selected row shows its disabled object and the others show their enabled
                // object; each side is skipped when that object is not assigned.
                if (childView.item.value == value)
                {
                    if(button.enabledButton != null)
                    {
                        button.enabledButton.SetActive(false);
                    }
                    if (button.disabledButton != null)
                    {
                        button.disabledButton.SetActive(true);
                    }
                }
                else
                {
                    if (button.enabledButton != null)
                    {
                        button.enabledButton.SetActive(true);
                    }
                    if (button.disabledButton != null)
                    {
                        button.disabledButton.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// 変更前後にあった要素をクリックした時、項目の変更のみを行う.
        /// </summary>
        public void OnChange(GameObject child)
        {
            ComboBoxChildView view = child.GetComponent<ComboBoxChildView>();
            // Goes through the value setter, so changeEvent runs only if the picked item differs;
            // Close runs either way.
            value = view.item.value;
            Close();
        }

        /// <summary>
        /// 閉じる.
        /// </summary>
        public void Close()
        {
            // closeEvent is started before the list is hidden and the title row is shown again.
            if (closeEvent != null)
            {
                CoroutineWrapper.BeginCoroutine(closeEvent());
            }
            dropList.SetActive(false);
            titleObj.SetActive(true);
        }

        private void Update()
        {
            // Unity calls this each frame; both steps return at once unless AnimationStart has
            // raised their flags.
            TweenList();
            TweenBackground();
        }

        private void TweenList()
        {
            if (!running)
            {
                return;
            }

            // Elapsed real time since AnimationStart; once it reaches durations, running is
            // cleared.
            float t = RealTime.time - beginTime;
            float x = 0;
            if (t >= durations)
            {
                x = toY;
                running = false;
            }
            else
            {
                x = ease(t, beginY, toY - beginY, durations); // 処理の変更
            }

            uiGrid.transform.localPosition = Vector3.zero;
            
        }

        private void TweenBackground()
        {
            if (!backgroundRunning)
            {
                return;
            }

            float t = RealTime.time - beginTime;
            float x = 0;
            // At or past backgroundDurations, the height is set to toHeight exactly and the flag
            // is cleared.
            if (t >= backgroundDurations)
            {
                x = toHeight;
                backgroundRunning = false;
            }
            else
            {
                x = ease(t, 0, toHeight, backgroundDurations);
            }
            // Abs turns a negative upward target into a height; with toHeight -152 at the halfway
            // point, ease gives -133, which is shown as 133.
            dropListBackground.height = (int)Mathf.Abs(x);
            
            // When opening upward, the background's Y is its height minus half a row, so each
            // frame it moves up by as much as it grew, and the clip region's centre follows.
            if (toHeight < 0)
            {
                this.dropListBackground.transform.localPosition = new Vector3 (
                    this.dropListBackground.transform.localPosition.x,
                    -uiGrid.cellHeight * 0.5f + dropListBackground.height, 
                    0);

                scrollViewPanel.baseClipRegion = new Vector4(
                    0, 
                    dropListBackground.height * 0.5f - uiGrid.cellHeight + 2,         // -高さ半分
                    itemBackground.width, 
                    dropListBackground.height);
            }
            else if (dropDown)
            {
                // When dropping down, the background stays half a row up, and only the clip region
                // changes, centred half the height below plus 6.
                this.dropListBackground.transform.localPosition = new Vector3 (
                    this.dropListBackground.transform.localPosition.x,
                    uiGrid.cellHeight * 0.5f, 
                    0);

                scrollViewPanel.baseClipRegion = new Vector4(0, -dropListBackground.height * 0.5f + 6, itemBackground.width, dropListBackground.height);
            }
            else
            {
                this.dropListBackground.transform.localPosition = new Vector3 (
                    this.dropListBackground.transform.localPosition.x,
                    uiGrid.cellHeight * 0.5f,
                    0
                    );
                scrollViewPanel.baseClipRegion = new Vector4(0, -dropListBackground.height * 0.5f + 2, itemBackground.width, dropListBackground.height);
            }

            // Moves the panel's local Y into its clip offset and zeroes the position, then
            // ResetPosition returns the scroll view to its start.
            scrollViewPanel.clipOffset = new Vector2(0, scrollViewPanel.clipOffset.y + scrollViewPanel.transform.localPosition.y);
            scrollViewPanel.transform.localPosition = Vector3.zero;
            scrollViewPanel.GetComponent<UIScrollView>().ResetPosition();
        }

        /// <summary>
        /// 動きをつける.
        /// </summary>
        private float ease(float t, float b, float c, float d)
        {
            // Cubic ease-out from b to b + c over d: t = 0 gives b, t = d gives b + c, and t = d /
            // 2 gives b + 0.875c.
            t = t / d - 1;
            return c * (t * t * t + 1) + b;
        }
    }
}
