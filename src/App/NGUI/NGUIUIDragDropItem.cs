/*
 * Extends NGUI's drag-and-drop item with callbacks for drag start, entering and leaving
 * containers, drop success and failure, a surface check, and HOTween scale animations. OnPress
 * records where the item and the pointer were. OnDrag either moves the item or starts a drag.
 * OnDragDropMove tracks the container under the pointer, and OnDragDropRelease parents the item to
 * that container or back to its grid. A coroutine started at drag start watches the touch and
 * forces a release if the drag ends without one; isDragDropFlag and mouseOverContainer carry state
 * across these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using Holoville.HOTween;
using UnityEngine;
using BattleServer.Shared.UnityWrap;

/// <summary>
/// Simple example script of how a UIDragDropItem can be made draggable. Attach this to the object you want to be draggable.
/// </summary>

namespace App.NGUI
{
    public class NGUIUIDragDropItem : UIDragDropItem
    {
        public OnContainerOver onContainerOver;                    // 前のイベント(ゲーム側で取得している)
        public OnContainerOut onContainerOut;                       // 前のイベント(ゲーム側で取得している)
        public SetAnimation setAnimation;                     // Containerに近づいた時にアニメーションを行う
        public RemoveAnimation removeAnimation;               // Containerに近づいた時にアニメーションを行う
        /// <summary>
        /// Called with the item's GameObject after the press-offset adjustment and before the base
        /// drag start.
        /// </summary>
        public OnDragStart onDragStart;
        public OnDropSuccess onDropSuccess;
        public OnDropFailure onDropFailure;
        public ValidateSurface validateSurface;                   // リターンでfalseが返ったら、Surfaceがなくなったとして扱う
        /// <summary>
        /// Where the item goes after a failed drop; Init sets it to the grid, and mParent is used
        /// while it is unset.
        /// </summary>
        public Transform parent;

        UIDragDropContainer mouseOverContainer; // OverしたContainerはOverしている間取っておく、onContainerOutに使用
        Vector3 onTouchMePosition;                                          // タッチした時の自分の座標
        Vector3 onTouchMousePosition;                                    // タッチした時のマウスの座標
        /// <summary>
        /// Set at the end of OnDragDropStart and cleared on every release; the watcher coroutine
        /// and the failure branch of release both read it.
        /// </summary>
        bool isDragDropFlag;                                                      // ドラッグアンドドロップを判断するフラグ

        public delegate void OnDragStart(GameObject obj);
        public delegate void
            OnContainerOver(GameObject obj, UIDragDropContainer container);
        public delegate void OnContainerOut(
            GameObject obj,
            UIDragDropContainer container
        );
        public delegate void OnDropSuccess(GameObject obj, UIDragDropContainer container);
        public delegate void OnDropFailure(GameObject obj);
        public delegate void SetAnimation(GameObject obj, UIDragDropContainer container);
        public delegate void RemoveAnimation(GameObject obj, UIDragDropContainer container);
        /// <summary>
        /// Gets the container, which may be null; returning false turns a drop on that container
        /// into a failure.
        /// </summary>
        public delegate bool ValidateSurface(UIDragDropContainer surface, UIDragDropItem item);

        /// <summary>
        /// 最初のInit
        /// </summary>
        public void Awake()
        {
            // Starts HOTween before any tween here runs and calls the base Start during Awake.
            HOTween.Init(true, true, true);
            base.Start();
        }

        /// <summary>
        /// 使う時にココを呼び出して使ってくれ
        /// </summary>
        public void Init(UIGrid grid)
        {
            // A horizontal grid sets the Vertical restriction and any other arrangement sets
            // Horizontal, so a drag along the grid's own axis does not pick the item up.
            restriction = grid.arrangement == UIGrid.Arrangement.Horizontal ? Restriction.Vertical : Restriction.Horizontal;
            parent = grid.transform;
        }

        private void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                // ドラッグ位置を調整する
                mPressTime = RealTime.time;
                // These two positions let OnDragDropStart keep the pointer's offset from the item.
                onTouchMePosition = transform.position;
                onTouchMousePosition = UICamera.lastWorldPosition;
            }
            else
            {
                // ドラッグが正常に終了出来ない時に、コレでドラッグをやめる
                if (mTouchID != Int32.MinValue)
                {
                    // Int32.MinValue marks no active drag; isDragDropRunning and OnDrag rely on
                    // it.
                    mTouchID = Int32.MinValue;
                }
            }
        }

        /// <summary>
        /// ドラッグ実行中にドラッグを終了するチェックをする
        /// </summary>
        /// <returns></returns>
        private IEnumerator WhenDragDropRunning()
        {
            // Checks once per frame until the touch ends or stops dragging this object. If no
            // release has run by then, it forces one on the last hovered container, or with null.
            while (isDragDropRunning())
            {
                yield return 0;
            }
            if (isDragDropFlag)
            {
                DebugWrap.LogError("NGUI Error :: WhenDragDropRunning Run!");
                OnDragDropRelease(mouseOverContainer == null ? null : mouseOverContainer.gameObject);
            }
        }

        /// <summary>
        /// ドラッグしているかどうか調べる
        /// ドラッグのステータスが変な時は強制的に止める
        /// </summary>
        private bool isDragDropRunning()
        {
            // Counts as not dragging when there is no touch id, the touch is gone, or the touch
            // drags another object.
            if (mTouchID == Int32.MinValue)
            {
                return false;
            }
            UICamera.MouseOrTouch touch = UICamera.GetTouch(mTouchID);
            if (touch == null || touch.dragged != gameObject)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ドラッグ開始の処理
        /// </summary>
        protected override void OnDragDropStart()
        {
            if (!base.enabled)
            {
                return;
            }

            DebugWrap.Log("OnDragDropStart mTouchID=" + mTouchID);
            // ドラッグ位置を調整する
            if ((RealTime.time - mPressTime) / RealTime.deltaTime > 2)
            {
                transform.position = UICamera.lastWorldPosition - onTouchMousePosition + onTouchMePosition;
            }
            if (onDragStart != null)
            {
                onDragStart(gameObject);
            }

            // Pulls the scroll view back within its bounds, not instantly, as the drag begins.
            if (mDragScrollView != null && mDragScrollView.scrollView != null)
                mDragScrollView.scrollView.RestrictWithinBounds(false);
            // Scales the item to 1.2 over 0.5 s with an elastic ease; HOTween.Complete on release
            // finishes it.
            HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)).Ease(EaseType.EaseOutElastic));
            base.OnDragDropStart();
            isDragDropFlag = true;
            // 処理が終わったかチェックしたくないのでStartCouroutine使わない
            CoroutineWrapper.BeginCoroutine(WhenDragDropRunning(), this);
        }

        /// <summary>
        /// ドラッグ中の処理
        /// </summary>
        void OnDrag(Vector2 delta)
        {
            // The active touch moves the item, with the delta scaled by the root's pixel-size
            // adjustment; any other touch may start a new drag if it passes the restriction.
            if (enabled && mTouchID == UICamera.currentTouchID)
            {
                OnDragDropMove((Vector3)delta * mRoot.pixelSizeAdjustment);
            }
            // 端末がタッチされていない時にisDragDropRunningが走ってしまうのを防ぐ
            else
            {
                // Each restriction filters by direction with a 5-unit margin. Horizontal stops
                // when |dy| exceeds |dx|+5, e.g. delta (2, 10), because 7 < 10. Vertical stops
                // when |dx|+5 exceeds |dy|. PressAndHold waits pressAndHoldDelay after the press.
                if (restriction == Restriction.None) return;
                if (restriction == Restriction.Horizontal)
                    if (Mathf.Abs(delta.x) + 5 < Mathf.Abs(delta.y)) return;
                if (restriction == Restriction.Vertical)
                    if (Mathf.Abs(delta.x) + 5 > Mathf.Abs(delta.y)) return;
                if (restriction == Restriction.PressAndHold)
                    if ((mPressTime + pressAndHoldDelay) > RealTime.time) return;

                // With cloneOnDrag, a copy is added under the same parent with the same local
                // transform and button color. The touch is passed to the copy, which starts its
                // own drag while this item stays put.
                if (cloneOnDrag)
                {
                    GameObject go = NGUITools.AddChild(transform.parent.gameObject, gameObject);
                    go.transform.localPosition = this.transform.localPosition;
                    go.transform.localRotation = this.transform.localRotation;
                    go.transform.localScale = this.transform.localScale;
                    UIButtonColor bc = go.GetComponent<UIButtonColor>();
                    if (bc != null)
                    {
                        bc.defaultColor = GetComponent<UIButtonColor>().defaultColor;
                    }
                    UICamera.currentTouch.dragged = go;
                    NGUIUIDragDropItem item = go.GetComponent<NGUIUIDragDropItem>();
                    item.Start();
                    item.OnDragDropStart();
                }
                else OnDragDropStart();
            }
        }

        /// <summary>
        /// OnDragで呼ばれるやつ
        /// </summary>
        /// <param name="delta"></param>
        protected override void OnDragDropMove(Vector3 delta)
        {
            base.OnDragDropMove(delta);
            // Containers are tracked only when an over or out listener is set.
            if (onContainerOver == null && onContainerOut == null) return;

            // Container上にドラッグしていた時の処理
            GameObject go = UICamera.hoveredObject;
            // The container is the nearest UIDragDropContainer above the hovered object; a
            // disabled one counts as none.
            UIDragDropContainer c = (bool)go ? NGUITools.FindInParents<UIDragDropContainer>(go) : null;
            // コンテナが止まっていたらターゲットを絞らない
            if (c != null && !c.enabled)
            {
                c = null;
            }
            // Over fires once for each container entered. Staying on the same container returns
            // early; switching fires out for the old one, then over for the new one; leaving fires
            // out once and clears the record.
            if (c != null)
            {
                // コンテナに重なっている時
                if (mouseOverContainer == c)
                    return;

                // 前にOverしていた物が残っていたら、Overが外れたのとして処理をする
                if (onContainerOut != null && mouseOverContainer != null)
                    onContainerOut(go, mouseOverContainer);

                if (onContainerOver != null) onContainerOver(go, c);
                // continer判定用
                mouseOverContainer = c;
            }
            else
            {
                // コンテナに重なっていない時
                if (mouseOverContainer == null)
                    return;

                if (onContainerOut != null)
                    onContainerOut(go, mouseOverContainer);
                mouseOverContainer = null;
            }
        }

        protected override void OnDragDropRelease(GameObject surface)
        {
            DebugWrap.Log("OnDragDropRelease mTouchID=" + mTouchID);
            // Finishes every running HOTween tween at once, including the drag-start scale-up,
            // before the item is placed.
            HOTween.Complete();
            // The copy made in OnDrag also has cloneOnDrag set, so when it is released it is
            // destroyed rather than placed.
            if (!cloneOnDrag)
            {
                mTouchID = Int32.MinValue;

                // Only the first of button, collider and 2D collider that exists is re-enabled.
                if (mButton != null)
                {
                    mButton.isEnabled = true;
                }
                else if (mCollider != null)
                {
                    mCollider.enabled = true;
                }
                else if (mCollider2D != null)
                {
                    mCollider2D.enabled = true;
                }

                // The target is the nearest enabled container above the released surface, or null.
                UIDragDropContainer container = surface != null ? surface.GetComponentInParent<UIDragDropContainer>() : null;
                if (container != null && !container.enabled)
                    container = null;

                // サーフェイスの有効無効は、プロジェクト毎に変わるので別途メソッドを渡してあげる
                bool isVSFlag = true;
                // validateSurface is called even when the container is null; if it returns false,
                // a hit counts as a failure.
                if (validateSurface != null)
                {
                    isVSFlag = validateSurface(container, this);
                }

                // Dragが成功した時
                if (container != null && isVSFlag)
                {
                    SetToContainer(container);
                    if (onDropSuccess != null)
                    {
                        onDropSuccess(gameObject, container);
                    }
                }
                // Dragが失敗した時に、親側のItemを大きくして更に親オブジェクトの座標設定を行う
                else if (isDragDropFlag)
                {
                    // This branch runs only for a drag that actually started. The item shrinks
                    // back and moves to parent, or to mParent when parent is unset.
                    PlayRemoveAnimation(container);
                    if (onDropFailure != null)
                    {
                        onDropFailure(gameObject);
                    }

                    mTrans.parent = parent ? parent : mParent;
                }

                // Runs after success too. The item is reparented to the container's transform
                // again, and any grid found there runs Init, which replaces the None restriction
                // set by SetToContainer.
                BackToParent(mTrans.parent, container);
            }
            else
            {
                NGUITools.Destroy(gameObject);
            }

            // Reset on every release, whether the item was placed or destroyed.
            mouseOverContainer = null;
            isDragDropFlag = false;
        }

        /// <summary>
        /// Dragアンドドロップが成功した時にコンテナの親にドロップ先の親をセットする
        /// </summary>
        public void SetToContainer(UIDragDropContainer container)
        {
            // Uses reparentTarget when it is set. A None restriction lets the placed item start a
            // drag in any direction.
            mTrans.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
            restriction = Restriction.None;
            if (setAnimation == null)
            {
                // Default placement: after 0.1 s, scale goes to 1 and local position to zero over
                // 0.05 s.
                HOTween.To(transform, 0.05f,
                    new TweenParms().
                    Delay(0.1f).
                    Prop("localScale", Vector3.one).
                    Prop("localPosition", Vector3.zero).
                    Ease(EaseType.Linear)
                );
            }
            else
            {
                setAnimation(gameObject, container);
            }


        }

        /// <summary>
        /// 親を入れ替えた後に、目的地に追随して行かせる
        /// </summary>
        /// <param name="parent"></param>
        public void BackToParent(Transform parent, UIDragDropContainer container = null, bool play = false)
        {
            // The release path plays its own shrink before calling this, so play is for other
            // callers.
            if (play)
            {
                PlayRemoveAnimation(container);
            }

            mTrans.parent = parent;
            mParent = mTrans.parent;
            // Caches the grid and table above the new parent. Whichever is found is told to
            // reposition, and a grid also reapplies Init.
            mGrid = NGUITools.FindInParents<UIGrid>(mParent);
            mTable = NGUITools.FindInParents<UITable>(mParent);

            if (mDragScrollView != null && gameObject.activeInHierarchy)
            {
                // Started only while the GameObject is active in the hierarchy.
                CoroutineWrapper.BeginCoroutine(EnableDragScrollView(), this);
            }
            NGUITools.MarkParentAsChanged(gameObject);
            if (mTable != null) mTable.repositionNow = true;
            if (mGrid != null)
            {
                Init(mGrid);
                mGrid.repositionNow = true;
            }
        }

        /// <summary>
        /// アイテムが小さくなるアニメーション
        /// </summary>
        void PlayRemoveAnimation(UIDragDropContainer container)
        {
            if (removeAnimation == null)
            {
                // Default shrink: scale goes from the drag-start 1.2 back to 1 over 0.2 s.
                HOTween.To(transform, 0.2f,
                    new TweenParms().
                    Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f)).
                    Ease(EaseType.Linear)
                );
            }
            else
            {
                removeAnimation(gameObject, container);
            }
        }

        /// <summary>
        /// ヘルパーのドラッグアンドドロップ専用処理
        /// </summary>
        /// <param name="obj"></param>
        public void DragDropRelease(GameObject obj)
        {
            // Lets outside code run the full release logic for a given surface object, or with
            // null for no surface.
            OnDragDropRelease(obj);
        }
    }
}
