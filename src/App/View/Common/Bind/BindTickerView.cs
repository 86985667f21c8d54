/*
 * Builds one child from tickerPrefab for each element of the list at BindPath and cycles them
 * through a single slot. The first child sits at center and the rest wait at the hide position. A
 * coroutine repeatedly tweens the shown child toward moveTo while the next one tweens in from the
 * hide position to center. UpdateView rebuilds the children and resets count and index, which the
 * running coroutine reads on each pass, so a rebind takes effect without restarting it.
 */
using BattleServer.Shared.UnityWrap;
using System.Collections;
using App.Util;
using Holoville.HOTween;
using UnityEngine;
using System.Collections.Generic;
using App.Model;

namespace App.View.Common.Bind
{
    public class BindTickerView : BindSingleView
    {
        /// <summary>
        /// Seconds the centered child stays in place before each swap.
        /// </summary>
        public float wait = 3.0f;
        /// <summary>
        /// Seconds each HOTween move takes, used for both the outgoing and the incoming child.
        /// </summary>
        public float duration = 3.0f;
        public Vector3 center;
        public Vector3 moveTo;
        
        /// <summary>
        /// isPlay stays true while the coroutine runs, so later updates never start a second loop.
        /// </summary>
        protected bool isPlay;

        /// <summary>
        /// count mirrors the length of the bound list; index is the tickerList position that is
        /// currently centered.
        /// </summary>
        protected int count;
        protected int index;

        protected List<ModelBase> cacheModels;
        protected List<GameObject> tickerList;

        public GameObject tickerPrefab;

        public override void Awake()
        {
            base.Awake ();
            
            // Adjustを新規にしたときの初期化時に、既に表示されているものがあったら消したい。とりあえず。
            this.ClearChild();
        }

        /// <summary>
        /// bind path で取得した List で Grid の下に動的に生成したオブジェクトを配置する
        /// </summary>
        public override void UpdateView ()
        {
            var models = this.GetByPath(this.BindPath) as System.Collections.IList;

            // 渡されたリストの参照が一緒であれば、更新の必要無し。
            if(models == this.cacheModels) {
                return;
            }
            //レイアウトされていたら、とりあえずクリア
            this. ClearChild();

            this.count = models.Count;
            this.index = 0;
            this.tickerList = new List<GameObject>();
            for(var i=0; i<count; i++) {
                GameObject child = UnityUtil.AddChild(this.gameObject, this.tickerPrefab);
                // Only the first child starts at center; the others are parked at the hide
                // position until their turn comes.
                if (i == 0) {
                    child.transform.localPosition = this.center;
                } else{
                    child.transform.localPosition = this.HidePosition();
                }
                var listView =  child.GetComponent<ListViewBase>();
                listView.UpdateWidget(models[i] as ModelBase);
                
                this.tickerList.Add(child);
            }


            if(false == this.isPlay){
                // StartCoroutine with a string needs this name to match TickerRoutine exactly.
                this.StartCoroutine("TickerRoutine");
            }
        }

        protected IEnumerator TickerRoutine () 
        {
            this.isPlay = true;
            // An empty list ends the routine and clears isPlay, so a later bind restarts it.
            if(this.count <= 0) {
                this.isPlay = false;
                yield break;
            }
            // Both flags start true, so the first pass goes straight to the wait.
            var current_complete = true;
            var next_complete = true;

            while (true) {
                // Polls once per frame until both tweens of the previous swap have reported
                // completion, so swaps never overlap.
                if(current_complete == false || next_complete == false) {      
                    yield return 0;
                    continue;
                }

                current_complete = false;
                next_complete = false;

                yield return new WaitForSeconds(this.wait);

                // A rebind resets index to 0, so it stays within the new tickerList.
                if(this.count <= 0) {
                    this.isPlay = false;
                    yield break;
                }
                var current = this.tickerList[this.index];
                var parms = new TweenParms().
                    Prop("localPosition", this.moveTo).
                        Ease(EaseType.Linear).
                        OnComplete(()=>{
                    // Once out of view, the old child is parked at the hide position and
                    // deactivated, ready to come back in on a later cycle.
                    current.transform.localPosition = this.HidePosition();
                    current.SetActive(false);
                    current_complete = true;
                }); 
                Holoville.HOTween.HOTween.To(current.transform, this.duration, parms);

                var next = this.tickerList[this.NextIndex()];
                // The incoming child is activated before its tween, because a child that already
                // finished a cycle was deactivated.
                next.SetActive(true);
                var next_parms = new TweenParms().
                    Prop("localPosition", this.center).
                        Ease(EaseType.Linear).
                        OnComplete(()=>{
                    next_complete = true;
                });
                Holoville.HOTween.HOTween.To(next.transform, this.duration, next_parms);

                // index advances with wraparound, matching NextIndex, so with 3 children the
                // centered one goes 0, 1, 2, 0.
                if(index + 1 < this.count) {
                    index++;
                } else {
                    index = 0;
                }
            }
        }
        
        protected int NextIndex() {
            if(this.index + 1 < this.count) {
                return this.index + 1;
            }
            return 0;
        }
        
        /// <summary>
        /// The hide position is center minus moveTo: center (0,0,0) and moveTo (0,100,0) give
        /// (0,-100), so here both children move up by 100. The result is a Vector2, so z is dropped
        /// and becomes 0 when assigned to localPosition.
        /// </summary>
        protected Vector2 HidePosition() {
            return this.moveTo * -1 + this.center;
        }
    }
}
