/*
 * Builds the NPC model tied to an artifact for the gacha scene and places it under this transform.
 * Build is a coroutine: it resolves the NPC through the artifact's anima record, waits for
 * AvatarCache to load resources and motions, then puts the avatar in the scene. The artifact,
 * gender and NPC id it stores are what ApplyArtifactOffset and RemoveAvatarFromScene use
 * afterwards.
 */
using System.Collections;
using BattleServer.Shared.Logic;
using UnityEngine;
using App.Model.Artifact;
using App.Model.Master;
using App.View.Actor;
using App.Util;

namespace App.View.Gacha
{
    public class NpcModelView : ViewBase
    {
        /// <summary>
        /// 魔法陣
        /// </summary>
        private App.Model.Master.Artifact artifact = null;

        /// <summary>
        /// 性別
        /// </summary>
        private int gender = 0;

        /// <summary>
        /// NPC ID
        /// </summary>
        private int npcId = 0;

        /// <summary>
        /// NPC 作成。表示は placeSkin.cs で行う
        /// </summary>
        public IEnumerator Build(App.Model.Master.Artifact artifact, int gender)
        {
            this.ClearChild();

            this.artifact = artifact;
            this.gender = gender;

            var anima = MasterCacher<ArtifactAnimaCacher, ArtifactAnima>.Instance().FindFromID(this.artifact.id);
            // Artifacts without an anima record have no NPC, so the coroutine ends with nothing
            // built.
            if (anima == null)
            {
                yield break;
            }

            this.npcId = anima.npc_id;

            // The NPC is taken at the player's maximum level.
            var master = MasterCacher<NpcCacher, NpcBase>.Instance().FindFromIDAndLevel(this.npcId, Global.UserService.OwnUser.status.GetMaxLevel());

            bool isBuilding = true;
            GameObject go = null;

            SySingleton<AvatarCache>.Instance.CacheMonsterResources(master, (handle) =>
            {
                go = SySingleton<AvatarCache>.Instance.Create(master, this.npcId, System.DateTime.Now);
                var ActorMonster = go.GetComponent<ActorMonster>();
                ActorMonster.SetInitialActionType(ActorCommon.ActionType.Idle);

                go.SetActive(true);
                // The new model is parked far away at 99999 on each axis while its motions load.
                go.transform.localPosition = Vector3.one * 99999;

                ActorMonster.LoadMotionAndSettings(master.species, () =>
                {
                    isBuilding = false;
                });
                ActorMonster.SetInitialActionType(ActorCommon.ActionType.Idle);
            });

            // Polls once per frame until the LoadMotionAndSettings callback clears isBuilding. If
            // that callback never fires, the coroutine keeps waiting.
            while (isBuilding)
            {
                yield return 0;
            }

            // One more end-of-frame wait comes before the model is moved to the origin and handed
            // to the scene.
            yield return new WaitForEndOfFrame();
            go.transform.localPosition = Vector3.zero;

            SySingleton<AvatarCache>.Instance.PutAvatarToScene(npcId, this.transform);
        }

        /// <summary>
        /// 魔法陣オフセットを適用する
        /// </summary>
        public void ApplyArtifactOffset()
        {
            // Uses the artifact and gender stored by Build, so it must be called after Build.
            GachaArtifactOffsetManager.ApplyArtifactOffset(this.gameObject, this.artifact, this.gender);
        }

        /// <summary>
        /// シーンからアバターを削除する
        /// </summary>
        public void RemoveAvatarFromScene()
        {
            // npcId is reset to 0 after removal, so a second call does nothing.
            if (this.npcId > 0)
            {
                SySingleton<AvatarCache>.Instance.RemoveAvatarFromScene(this.npcId);
                this.npcId = 0;
            }
        }
    }
}
