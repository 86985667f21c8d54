/*
 * Shows a list of models as child objects under an NGUI scroll view, built from listPrefab through
 * GameObjectCacher, with at most maxListNum of them alive at once. UpdateView rebuilds the page
 * when the models changed. Pulldown events, Rotate, Insert and Remove add or drop single objects
 * or whole pages at either end without a rebuild. Each object is named "List" plus its model's
 * zero-padded index, and GetViews sorts by that name, so every walk over the views in model order
 * depends on RenameViews running after the model list shifts. The panel's position and clipping
 * are captured once in Awake and restored on each rebuild.
 */
using App.Controller;
using App.Model;
using App.NGUI;
using App.Util;
using App.View.Common.Animation;
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Common
{
    public class ScrollView : ViewBase
    {
        /// <summary>
        /// Snapshot of the panel's position and clipping taken in Awake; InitDraggablePanel writes
        /// it back so each rebuild starts from the original scroll position.
        /// </summary>
        private class UIPanelSetting
        {
            public Vector3 localPosition;
            public Vector2 clipOffset;
            public Vector4 clipping;

            public UIPanelSetting(UIPanel panel)
            {
                localPosition = panel.transform.localPosition;
                clipOffset = panel.clipOffset;
                clipping = panel.baseClipRegion;
            }
        }

        /// <summary>
        /// GetMaxNum multiplies this by maxListNum, so with 1 the cap on live objects equals the
        /// page size.
        /// </summary>
        private const int MAX_PAGE_NUM = 1;

        public NGUIUIDragDropItem.OnContainerOver onContainerOver;
        public NGUIUIDragDropItem.OnContainerOut onContainerOut;
        public NGUIUIDragDropItem.SetAnimation onDropSetAnimation;
        public NGUIUIDragDropItem.RemoveAnimation onDropRemoveAnimation;
        public NGUIUIDragDropItem.OnDragStart onDragStart;
        public NGUIUIDragDropItem.OnDropSuccess onDropSuccess;
        public NGUIUIDragDropItem.OnDropFailure onDropFailure;
        public NGUIUIDragDropItem.ValidateSurface validateSurface;

        public GameObject listPrefab;
        /// <summary>
        /// Page size: how many objects UpdateView, ShowNextList and ShowPreviousList create, and
        /// the cap DestroyListObject trims back to.
        /// </summary>
        [Range(1, 200), SerializeField] private int maxListNum = 50;
        [SerializeField] private bool useCache;
        [SerializeField] private UIScrollView draggablePanel;
        /// <summary>
        /// When set, OnPulldownEvent returns at once, so paging on pulldown is off.
        /// </summary>
        [SerializeField] private bool isSmoothRotate;
        /// <summary>
        /// When set, UpdateView rebuilds on every call even if the models look unchanged.
        /// </summary>
        [SerializeField] private bool forceUpdate;
        [SerializeField] private bool CanDragDrop;

        private UIGrid grid;
        private UITable table;
        protected List<ModelBase> models = new List<ModelBase>();
        /// <summary>
        /// Starts true so the first UpdateView always builds; Insert and Remove set it so the next
        /// UpdateView rebuilds, and UpdateView clears it.
        /// </summary>
        private bool isDirty = true;
        /// <summary>
        /// Set while a SpringPanel animation from a pulldown runs, so further pulldowns are ignored
        /// until its onFinished clears it.
        /// </summary>
        private bool isShowNext = false;
        private UIPanelSetting panelSetting;

        public virtual void Awake()
        {
            base.Awake();

            this.onNotifyStart = null;
            this.onNotifyComplete = null;

            // 引数にUIDragPanelを受け取る場合はprivateで受け取  らないと、Inspectorと食い違い
            // エラーとなる場合があるのでprivateで引数にして利用するか、FindInParents()を利
            // する（今回は後者で対処）

            if (this.draggablePanel == null)
            {
                this.draggablePanel = NGUITools.FindInParents<UIScrollView>(gameObject);
            }

            // Pulldown callbacks are hooked only when the scroll view is an NGUIUIScrollView;
            // SendPulldownEvent can call the same handler directly.
            if (draggablePanel is NGUIUIScrollView)
            {
                (draggablePanel as NGUIUIScrollView).onPulldown = OnPulldownEvent;
            }

            // Needs draggablePanel found by now with a UIPanel on it; the settings are read once
            // here, before any list content moves the panel.
            panelSetting = new UIPanelSetting(draggablePanel.GetComponent<UIPanel>());

            // A UIGrid takes precedence; UITable is looked up only when there is no grid, and
            // Reposition drives whichever one is present.
            this.grid = GetComponent<UIGrid>();
            if (this.grid == null)
            {
                this.table = GetComponent<UITable>();
            }
        }

        protected virtual void Init()
        {
            InitDraggablePanel();
            ClearChild();
        }

        protected override void ClearChild()
        {
            // Children removed with Destroy stay until the end of the frame, so childCount does
            // not shrink while this loop indexes them.
            for (int i = 0; i < transform.childCount; ++i)
            {
                // オブジェクトキャッシュを利用しない場合はDestroyする。
                if (!useCache)
                {
                    Destroy(transform.GetChild(i).gameObject);
                }
                // オブジェクトキャッシュ用コンポーネントを利用する場合は
                // Destroy()はしない.
                else
                {
                    GameObjectCacher.Instance.DisableObject(transform.GetChild(i).gameObject, listPrefab);
                }
            }
            base.ClearChild();
        }


        #region Commonメソッド

        /// <summary>
        /// Copies any IList into a new List&lt;ModelBase&gt;; null gives an empty list, and entries
        /// that are not ModelBase become null.
        /// </summary>
        private List<ModelBase> ChangeModelsToList(IList models)
        {
            List<ModelBase> modelList = new List<ModelBase>();
            if (models == null)
            {
                return modelList;
            }

            for (int i = 0; i < models.Count; i++)
            {
                modelList.Add(models[i] as ModelBase);
            }
            return modelList;
        }

        public void ClearModels()
        {
            this.models.Clear();
        }

        public void MarkAsDirty()
        {
            this.isDirty = true;
        }

        private bool CheckModelsUpdated(IList models)
        {
            // A null list or a different count counts as a change without comparing items.
            if (models == null || this.models.Count != models.Count)
            {
                return true;
            }

            for (int i = 0; i < this.models.Count; i++)
            {
                var model = models[i] as ModelBase;
                // Compares by position, calling IsChanged on the new model with the old one at the
                // same index; the first difference ends the scan.
                if (model.IsChanged(this.models[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the model list on every call but recreates objects only when something changed;
        /// start is the first model index shown, and showLastPage overrides it to show the final
        /// page.
        /// </summary>
        public void UpdateView(IList models, bool showLastPage = false, int start = 0)
        {
            ready = false;

            bool refreshed = forceUpdate || isDirty;

            if (!refreshed)
            {
                refreshed = CheckModelsUpdated(models);
            }

            // The new list is kept even when nothing is rebuilt, so later paging reads the
            // caller's current models.
            this.models = ChangeModelsToList(models);

            if (refreshed)
            {
                Init();

                if (showLastPage)
                {
                    // Example: 120 models with maxListNum 50 give start 70 and last 120, so models
                    // 70 to 119 are shown; with 30 models start is 0.
                    start = Mathf.Max(this.models.Count - maxListNum, 0);
                }

                int last = this.models.Count;

                if (maxListNum != 0 && !showLastPage)
                {
                    // Example: start 0 with 120 models and maxListNum 50 gives last 50; start 100
                    // gives 120, as the end is clamped to the count.
                    last = GetLastIndexOfCurrentPage(start);
                }

                for (int i = start; i < last; ++i)
                {
                    ModelBase model = this.models[i];
                    CreateListObject(model);
                }

                Reposition();
            }

            isDirty = false;

            ready = true;
        }

        /// <summary>
        /// Takes an object from the cache as a child of this list, names it from the model's
        /// current index, binds its first ListViewBase to the model and makes it draggable; callers
        /// must put the model in the list first so the name is right.
        /// </summary>
        protected virtual GameObject CreateListObject(ModelBase model)
        {
            // シーンが切り替わっても破棄しないオブジェクト化
            GameObject newitem = GameObjectCacher.Instance.GetObject(gameObject, listPrefab, true, false, true);

            newitem.name = GetObjectName(model);
            newitem.SetActive(true);

            ListViewBase[] list = newitem.GetComponentsInChildren<ListViewBase>(true);
            if (list.Length > 0)
            {
                list[0].ResetController();
                list[0].UpdateWidget(model);
            }

            UIDragScrollView dragScrollView = newitem.GetComponent<UIDragScrollView>();
            // UIDragScrollView passes drags on the item to the scroll view, so the list scrolls
            // when items are dragged.
            if (dragScrollView == null)
            {
                newitem.AddComponent<UIDragScrollView>();
            }

            if (CanDragDrop)
            {
                var item = newitem.GetComponent<NGUIUIDragDropItem>();
                if (item == null)
                {
                    item = newitem.AddComponent<NGUIUIDragDropItem>();
                }

                // The delegates are copied when the item is made, so later changes to this view's
                // delegate fields reach only items created afterwards.
                item.Init(grid);
                item.onContainerOver = this.onContainerOver;
                item.onContainerOut = this.onContainerOut;
                item.setAnimation = this.onDropSetAnimation;
                item.removeAnimation = this.onDropRemoveAnimation;
                item.onDragStart = this.onDragStart;
                item.onDropSuccess = this.onDropSuccess;
                item.onDropFailure = this.onDropFailure;
                item.validateSurface = this.validateSurface;
            }

            return newitem;
        }

        public IEnumerator ShowLastPage()
        {
            // Waits until the end of the current frame, after this frame's updates have run,
            // before jumping to the end.
            yield return new WaitForEndOfFrame();
            MoveToLastPosition();
        }

        /// <summary>
        /// Creates objects for models from startIndex forward, up to maxListNum of them; the caller
        /// trims the opposite end.
        /// </summary>
        protected void ShowNextList(int startIndex)
        {
            int last = GetLastIndexOfCurrentPage(startIndex);

            ListViewBase[] objList = GetViews();

            for (int i = startIndex; i < last; i++)
            {
                GameObject obj = CreateListObject(models[i]);
            }
        }

        /// <summary>
        /// Exclusive end index of a page starting at startIndex, clamped to the model count.
        /// </summary>
        private int GetLastIndexOfCurrentPage(int startIndex)
        {
            int last = startIndex + maxListNum;
            return last <= models.Count ? last : models.Count;
        }



        protected void ShowPreviousList(int startIndex)
        {
            // Counts backwards from startIndex. Example with maxListNum 50: startIndex 69 gives
            // first 20, so 50 objects; startIndex 30 gives first 0, so 31 objects.
            int first = (startIndex - maxListNum) < 0 ? 0 : startIndex - maxListNum + 1;

            ListViewBase[] objList = GetViews();

            for (int i = startIndex; i >= first; i--)
            {
                GameObject obj = CreateListObject(models[i]);
            }
        }

        /// <summary>
        /// 一覧の末尾/先頭の許容枚数を超えるオブジェクト取り除く
        /// </summary>
        /// <param name="isDeleteHeadObject"></param>
        public void DestroyListObject(bool isDeleteHeadObject, int addNum = 0)
        {
            // Excess over the cap plus addNum. Example: 70 children with a cap of 50 remove 20,
            // the views at 0 to 19 for the head or at 50 to 69 for the tail.
            int destroyNum = transform.childCount - GetMaxNum();
            destroyNum += addNum;
            if (destroyNum <= 0)
            {
                return;
            }

            int start = 0;
            int last = 0;
            if (isDeleteHeadObject)
            {
                start = 0;
                last = destroyNum - 1;
            }
            else
            {
                last = transform.childCount - 1;
                start = transform.childCount - destroyNum;
            }

            // Positions index the name-sorted views, which is model order; childCount may include
            // children without a ListViewBase, so indices past the view array are skipped.
            ListViewBase[] listView = GetViews();
            for (int i = start; i <= last; i++)
            {
                if (i < listView.Length)
                {
                    GameObjectCacher.Instance.DisableObject(listView[i].gameObject, listPrefab);
                }
            }

            Reposition();
        }

        protected void Reposition()
        {
            // The grid lays out at once; the table only gets a flag, which NGUI acts on in its own
            // update.
            if (grid != null)
            {
                grid.Reposition();
            }
            if (table != null)
            {
                table.repositionNow = true;
            }
        }

        private void InitDraggablePanel()
        {
            // 一覧上のオブジェクト位置をシーンを遷移する度にリセットさせるように引数にとる
            draggablePanel.transform.localPosition = panelSetting.localPosition;
            draggablePanel.GetComponent<UIPanel>().baseClipRegion = panelSetting.clipping;
            draggablePanel.GetComponent<UIPanel>().clipOffset = panelSetting.clipOffset;
        }

        /// <summary>
        /// Inserts model at index and, unless createObject is false, adds its object, then renames
        /// all views, trims the head back to the cap, and either jumps to the end or keeps the
        /// scroll bar near where it was.
        /// </summary>
        public void Insert(ModelBase model, int index, bool createObject = true, bool resetPosition = true, float offset = 0)
        {
            float scrollBarOffset = 0;
            UIProgressBar progressBar = null;

            if (this.draggablePanel.movement == UIScrollView.Movement.Vertical)
            {
                progressBar = this.draggablePanel.verticalScrollBar;
            }
            else if (this.draggablePanel.movement == UIScrollView.Movement.Horizontal)
            {
                progressBar = this.draggablePanel.horizontalScrollBar;
            }

            if (progressBar != null)
            {
                // The scroll bar value is read before the list changes so it can be restored when
                // resetPosition is false.
                scrollBarOffset = progressBar.value;
            }

            if (this.models == null)
            {
                this.models = new List<ModelBase>();
            }
            if (this.models.Contains(model))
            {
                return;
            }

            // List.Insert throws if index is below 0 or above the count.
            this.models.Insert(index, model);
            isDirty = true;

            if (createObject)
            {
                CreateListObject(model);
            }

            // Inserting shifts the indices of later models, so every view is renamed before
            // trimming by name order.
            RenameViews();
            DestroyListObject(true);

            if (resetPosition)
            {
                MoveToLastPosition();
            }
            else
            {
                if (progressBar != null)
                {
                    // Example: a bar at 0.6 with offset 0.1 is set to 0.5; the result never goes
                    // below 0.
                    progressBar.value = Mathf.Max(scrollBarOffset - offset, 0);
                }
            }
        }

        public bool Rotate(bool next, Action<GameObject, ListViewBase[]> offsetAction = null)
        {
            int index = -1;
            return Rotate(next, true, offsetAction, ref index);
        }

        /// <summary>
        /// Adds the object for the model just past the last shown one (next) or just before the
        /// first one, removing none. Index -1 or a given offsetAction makes it look up the edge
        /// from the views; otherwise the given index is stepped, and index is left at the stepped
        /// value so repeated calls can skip the lookup.
        /// </summary>
        public bool Rotate(bool next, bool isReposition, Action<GameObject, ListViewBase[]> offsetAction, ref int index)
        {
            ListViewBase[] views = null;

            if (offsetAction != null || index == -1)
            {
                views = GetViews();
                if (views.Length == 0)
                {
                    return false;
                }

                // Example: with models 10 to 19 shown, next starts from 19 and creates model 20;
                // previous starts from 10 and creates model 9.
                index = next ? GetLastIndexOfCurrentModels() : GetFirstIndexOfCurrentModels();
            }

            index = next ? index + 1 : index - 1;

            // Past either end nothing is created and false is returned, though the layout is still
            // refreshed.
            if (index < 0 || index >= models.Count)
            {
                Reposition();
                return false;
            }

            var obj = CreateListObject(models[index]);

            if (offsetAction != null)
            {
                // views is the set before the new object was added.
                offsetAction(obj, views);
            }
            if (isReposition)
            {
                Reposition();
            }

            return true;
        }


        public void MoveToLastPosition()
        {
            // Sets the scrolling axis to the full drag amount of 1 while the other axis keeps the
            // content pivot's offset; each branch applies it once with and once without updating
            // scroll bars.
            Vector2 pivotDragOffset = NGUIMath.GetPivotOffset(this.draggablePanel.contentPivot);

            if (this.draggablePanel.shouldMoveHorizontally)
            {
                this.draggablePanel.SetDragAmount(1.0f, pivotDragOffset.y, true);
                this.draggablePanel.SetDragAmount(1.0f, pivotDragOffset.y, false);
            }
            else if (this.draggablePanel.shouldMoveVertically)
            {
                this.draggablePanel.SetDragAmount(pivotDragOffset.x, 1.0f, false);
                this.draggablePanel.SetDragAmount(pivotDragOffset.x, 1.0f, true);
            }
        }

        public void Remove(ModelBase model)
        {
            if (!models.Contains(model))
            {
                return;
            }

            models.Remove(model);
            isDirty = true;

            var views = GetViews();
            // The view is matched by reference to its model, not by name.
            ListViewBase view = Array.Find(views, (a) => { return a.model == model; });

            if (view != null)
            {
                GameObjectCacher.Instance.DisableObject(view.gameObject, listPrefab);
            }

            RenameViews();
        }

        private void RenameViews()
        {
            ListViewBase[] views = GetViews();
            foreach (ListViewBase view in views)
            {
                view.gameObject.name = GetObjectName(view.model);
            }
            Reposition();
        }

        private string GetObjectName(ModelBase model)
        {
            // Eleven zero-padded digits make name order match index order, e.g. index 5 gives
            // List00000000005, which sorts before List00000000012.
            return "List" + models.IndexOf(model).ToString("00000000000");
        }

        public ListViewBase[] GetViews()
        {
            // Collects active components only, then drops nested ones under the children, leaving
            // the direct list items.
            var list = new List<ListViewBase>(gameObject.GetComponentsInChildren<ListViewBase>());

            for (int i = list.Count - 1; 0 <= i; --i)
            {
                if (list[i].transform.parent != transform)
                {
                    list.RemoveAt(i);
                }
            }

            var array = list.ToArray();

            Array.Sort(array, (a, b) =>
            {
                return string.Compare(a.gameObject.name, b.gameObject.name);
            });
            return array;
        }

        public void SendPulldownEvent(NGUIUIScrollView.PulldownType pulldownType)
        {
            OnPulldownEvent(pulldownType);
        }

        /// <summary>
        /// Model index of the last shown view, or -1 if its model is no longer in the list; at
        /// least one view must exist.
        /// </summary>
        private int GetLastIndexOfCurrentModels()
        {
            var views = GetViews();
            ListViewBase beginView = views[views.Length - 1];
            if (beginView == null)
            {
                return -1;
            }

            ModelBase beginModel = beginView.model;
            return models.IndexOf(beginModel);
        }

        public int GetFirstIndexOfCurrentModels()
        {
            var views = GetViews();
            ListViewBase beginView = views[0];
            if (beginView == null)
            {
                return -1;
            }

            ModelBase beginModel = beginView.model;
            return models.IndexOf(beginModel);
        }

        /// <summary>
        /// Loads the page beyond the edge view in the pull direction and trims as many from the
        /// other end. Example with maxListNum 50 and 120 models, showing 0 to 49: Next creates 50
        /// to 99 and removes 0 to 49.
        /// </summary>
        protected void OnPulldownEvent(NGUIUIScrollView.PulldownType pulldownType)
        {
            if (isShowNext)
            {
                return;
            }

            if (models.Count == 0)
            {
                return;
            }

            if (isSmoothRotate)
            {
                return;
            }

            var views = GetViews();

            int beginViewIndex = (pulldownType == NGUIUIScrollView.PulldownType.Next) ? (views.Length) - 1 : 0;

            // end is the model index at the far end in the pull direction; if the edge view
            // already shows it, there is nothing more to load.
            int end = (pulldownType == NGUIUIScrollView.PulldownType.Next) ? (models.Count - 1) : 0;

            ListViewBase beginView = views[beginViewIndex];
            if (beginView == null)
            {
                return;
            }

            ModelBase beginModel = beginView.model;
            int beginIndex = models.IndexOf(beginModel);
            if (beginIndex == -1)
            {
                return;
            }

            if (beginIndex != end)
            {
                // Without a SpringPanel no lock is set, and any earlier onFinished handler is
                // replaced.
                SpringPanel panel = draggablePanel.GetComponent<SpringPanel>();
                if (panel != null)
                {
                    isShowNext = true;
                    panel.onFinished = delegate
                    {
                        isShowNext = false;
                        return;
                    };
                }

                int next = (pulldownType == NGUIUIScrollView.PulldownType.Next) ? (beginIndex + 1) : (beginIndex - 1);

                if (pulldownType == NGUIUIScrollView.PulldownType.Next)
                {
                    ShowNextList(next);
                    DestroyListObject(true);
                }
                else
                {
                    ShowPreviousList(next);
                    DestroyListObject(false);
                }
            }
        }

        /// <summary>
        /// Tweens obj as the request's ON_GRID_REPOSITION_END_CALLBACK entry describes, once the grid
        /// has placed it: the caller repositions the grid right after this call, so the tween starts
        /// a frame later, from where the grid put obj or from the custom start.
        /// </summary>
        public void onSetPositionCallback(GameObject obj, ControllerRequest request)
        {
            StartCoroutine(PlayPositionTween(obj, request.Get<ControllerRequest>(PositionTweenAnimation.ON_GRID_REPOSITION_END_CALLBACK)));
        }

        /// <summary>
        /// Reads its settings from the nested request; Once plays a single loop, PingPong loops
        /// forever back and forth, and any other style loops forever from the start.
        /// </summary>
        private IEnumerator PlayPositionTween(GameObject obj, ControllerRequest tween)
        {
            yield return null;

            bool isLocal = tween.Get<PositionTweenAnimation.TweenType>(PositionTweenAnimation.GRID_CALLBACK_TWEEN) == PositionTweenAnimation.TweenType.Localposition;
            if (tween.Get<PositionTweenAnimation.StartPositionType>(PositionTweenAnimation.GRID_CALLBACK_START_POSITION) == PositionTweenAnimation.StartPositionType.Custom)
            {
                Vector3 start = tween.Get<Vector3>(PositionTweenAnimation.GRID_CALLBACK_CUSTOM_START_POSITION);
                if (isLocal)
                {
                    obj.transform.localPosition = start;
                }
                else
                {
                    obj.transform.position = start;
                }
            }

            PositionTweenAnimation.StyleType style = tween.Get<PositionTweenAnimation.StyleType>(PositionTweenAnimation.GRID_CALLBACK_STYLE);
            TweenParms parms = new TweenParms()
                .Prop(isLocal ? "localPosition" : "position", tween.Get<Vector3>(PositionTweenAnimation.GRID_CALLBACK_END_POSITION), tween.Get<bool>(PositionTweenAnimation.GRID_CALLBACK_IS_RELATIVE))
                .Delay(tween.Get<float>(PositionTweenAnimation.GRID_CALLBACK_DELAY))
                .Loops(style == PositionTweenAnimation.StyleType.Once ? 1 : -1, style == PositionTweenAnimation.StyleType.PingPong ? LoopType.Yoyo : LoopType.Restart);
            if (tween.Get<bool>(PositionTweenAnimation.GRID_CALLBACK_DESTROY_OBJECT))
            {
                parms.OnComplete(() => Destroy(obj));
            }
            HOTween.To(obj.transform, tween.Get<float>(PositionTweenAnimation.GRID_CALLBACK_DURATION), parms);
        }

        public IList GetModels()
        {
            // Returns the live list, so changes made by the caller affect this view.
            return models;
        }

        #endregion

        #region パブリックメソッド

        public int GetMaxNum()
        {
            return maxListNum * MAX_PAGE_NUM;
        }

        public void ResetPosition()
        {
            this.draggablePanel.ResetPosition();
        }

        public void FocusItemVertical(int index)
        {
            // Needs a UIGrid on this object for the row height.
            FocusItemVertical(index, this.grid.cellHeight);
        }

        public void FocusItemVertical(int index, float cellHeight)
        {
            float scrollBarOffset = 0.0f;
            float objOffset = cellHeight * index;
            // Scrollable distance: content height minus panel height.
            float barMaxOffset = draggablePanel.bounds.size.y - draggablePanel.panel.height;

            if (objOffset > barMaxOffset)
            {
                objOffset = barMaxOffset;
            }

            if (barMaxOffset > 0)
            {
                // Example: cellHeight 100, content 1000 and panel 400 give a max of 600; index 3
                // gives 0.5, index 8 clamps to 1. Content no taller than the panel leaves 0.
                scrollBarOffset = objOffset / barMaxOffset;
            }

            this.draggablePanel.SetDragAmount(1.0f, scrollBarOffset, false);
        }
        #endregion
    }
}
