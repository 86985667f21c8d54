/*
 * Runs the multi-item gacha reveal. On Start it finds the parent GachaAnimationView and plays one
 * artifact reveal per item slot, in order, each waiting for its own duration. Each reveal fills an
 * icon with the won artifact, adds rarity effects and drives the camera animator to the matching
 * drop state. When all reveals have played, it sets the camera's ProgressFlag, which
 * GachaCameraStateMachineBehaviourPlural reads. Opening the result dialog ends the sequence early
 * without setting it.
 */
using UnityEngine;
using System.Collections;
using App.Controller.Gacha;
using App.Model;
using App.Model.Artifact;
using App.Model.Master;
using App.Util;
using App.View.Actor;
using App.View.Common;
using App.View.Status;
using BattleServer.Shared.Logic;

namespace App.View.Gacha
{
    public class RootGetItemPluralView : ViewBase
    {
        /// <summary>
        /// 親
        /// </summary>
        private GameObject effectParent;

        /// <summary>
        /// 抽選対象アイテム
        /// </summary>
        [SerializeField]
        private GameObject[] items;

        /// <summary>
        /// アイテム取得位置
        /// </summary>
        [SerializeField]
        private GameObject getItemPos;

        /// <summary>
        /// 魔法陣アイコン
        /// </summary>
        [SerializeField]
        private GameObject artifactIconObject = null;

        /// <summary>
        /// レアの場合の特殊エフェクト
        /// </summary>
        [SerializeField]
        private GameObject[] rarityKiraPlurals;

        /// <summary>
        /// レアの場合の特殊エフェクト
        /// </summary>
        [SerializeField]
        private GameObject[] rarityMirrorEffectCharges;

        /// <summary>
        /// スターレアの場合の特殊エフェクト
        /// </summary>
        [SerializeField]
        private GameObject[] rareKiraEffectPoses;

        /// <summary>
        /// 魔法陣が出現してからアイテム取得演出が終わるまで(秒)
        /// </summary>
        [SerializeField]
        private float[] times;

        /// <summary>
        /// ガチャアニメーションビュー
        /// </summary>
        private GachaAnimationView gachaAnimationView;

        private void Start()
        {
            this.gachaAnimationView = NGUITools.FindInParents<GachaAnimationView>(this.gameObject);
            this.effectParent = this.gachaAnimationView.itemEffectParent;
            CoroutineWrapper.BeginCoroutine(this.CreateArtifacts(), this);
        }

        /// <summary>
        /// 抽選対象アイテムを作成する
        /// </summary>
        private IEnumerator CreateArtifacts()
        {
            // Contents come from the "bonusContents" binding. Only as many reveals play as there
            // are both item slots and contents.
            var bonusContents = this.Get("bonusContents") as BonusContent[];
            var cameraAnimator = this.gachaAnimationView.GetCameraAnimator();
            for (var i = 0; i < this.items.Length; i++)
            {
                // Checked before each reveal, so a result dialog opened partway through ends the
                // sequence at the next item.
                if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.GachaResultDialog))
                {
                    yield break;
                }

                if (i >= bonusContents.Length)
                {
                    break;
                }

                // Reveals run one after another, with each awaited before the next starts. isLast
                // marks the final content, not the final slot.
                yield return CoroutineWrapper.BeginCoroutine(this.CreateArtifact(i, bonusContents[i], cameraAnimator, i == bonusContents.Length - 1), this);
            }

            // 2 is GachaPluralProgress.waitClick. It is not reached when the result dialog is open.
            cameraAnimator.SetInteger("ProgressFlag", 2);
        }

        /// <summary>
        /// 魔法陣1枚の演出
        /// </summary>
        /// <param name="index">魔法陣インデックス</param>
        /// <param name="bonusContent">魔法陣</param>
        /// <param name="cameraAnimator">カメラアニメータ</param>
        /// <param name="isLast">最後か</param>
        private IEnumerator CreateArtifact(int index, BonusContent bonusContent, Animator cameraAnimator, bool isLast)
        {
            var obj = SySingleton<GameObjectCacher>.Instance.GetObject(this.getItemPos, this.items[index]);

            var animator = obj.GetComponent<Animator>();
            var iconObject = SySingleton<GameObjectCacher>.Instance.GetObject(obj, this.artifactIconObject);
            var equipmentIcon = iconObject.GetComponent<EquipmentIconView>();

 
            // The icon shows a copy built from the master artifact, not the master record itself.
            var artifactMaster = MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID(bonusContent.id);
            var artifact = App.Model.Artifact.Artifact.CopyArtifact((App.Model.Master.Artifact)artifactMaster);
            equipmentIcon.UpdateWidget(artifact);

            //先頭はスターレア２度目
            var rarity = index == 0 ? 2 :artifactMaster.rarity;
            // Display rarity: index 0 is always 2, and other items use the master rarity capped at
            // 4. Example: index 3 with rarity 5 gives 4, and with rarity 1 gives 1.
            if(rarity > 3)
            {
                rarity = 4;
            }

            // Rarity 2 to 4 picks rarityMirrorEffectCharges[0] to [2]; rarity 1 gets no charge
            // effect.
            if (rarity >= 2)
            {
                var mirrorEffectCharge = SySingleton<GameObjectCacher>.Instance.GetObject(this.effectParent, this.rarityMirrorEffectCharges[rarity - 2]);
                var mirrorEffectChargePos = mirrorEffectCharge.transform.GetChild(0);
                AddRenderQueueManager(mirrorEffectChargePos, equipmentIcon);
            }

            // This check uses the master rarity, not the display rarity, so the first item can
            // still get the kira effect. Example: index 2 with master rarity 4 adds
            // rarityKiraPlurals[1] and plays "GetItem_3_3".
            if (artifactMaster.rarity >= 3)
            {
                SySingleton<GameObjectCacher>.Instance.GetObject(obj, this.rarityKiraPlurals[Mathf.Min(artifactMaster.rarity, 4) - 3]);
                animator.Play("GetItem_" + (index + 1) + "_" + (rarity - 1));
            }

            // The camera jumps to "GachaDropPlural_{rarity-1}" from its start. Rarity 1 lands on
            // GachaDropPlural_0, the plural behaviour's default state.
            cameraAnimator.Play("GachaDropPlural_" + (rarity - 1));
            cameraAnimator.SetTime(0);

            // times holds one duration for each display rarity from 1 to 4.
            yield return new WaitForSeconds(this.times[rarity - 1]);

            // After the last reveal, the effect is picked by the camera animator's "Rarity"
            // integer minus 2, so that value must be at least 2 here.
            if (isLast)
            {
                //★4の黒表示
                SySingleton<GameObjectCacher>.Instance.GetObject(this.effectParent, this.rareKiraEffectPoses[cameraAnimator.GetInteger("Rarity") - 2]);
            }
        }



        /// <summary>
        /// Adds a RenderQueueManager, bound to the icon's Background sprite at depth 1, to each
        /// direct child named StarEffect. Other children are left alone.
        /// </summary>
        private void AddRenderQueueManager(Transform mirrorEffectChargePos,EquipmentIconView equipmentIcon){
            foreach (Transform obj in mirrorEffectChargePos)
            {
                if(obj.name != "StarEffect")
                {
                    continue;
                }
                var renderQueueManager = obj.gameObject.AddComponent<RenderQueueManager>();
                renderQueueManager.SetWidget(equipmentIcon.transform.FindChild("Background").GetComponent<UISprite>());
                renderQueueManager.SetDepth(1);
            }
        }
    }
}
