/*
 * Drives a scripted battle simulation through public calls: it points every party member at the
 * first enemy, points the first enemy at a chosen party member, makes a party member or the first
 * enemy cast a skill by ID, toggles a camera animator flag, and moves avatars to loaded camera
 * positions. Each targeting or skill call reads the party and enemy lists from ClientRoom, and
 * logs and returns when the index is too large or there is no enemy. A player skill is kept on
 * both the client character and its matching server character, and every cast goes through the
 * inherited UseSkill with the server character and skill.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using App.Controller;
using static App.Global;
using App.Model;
using App.Model.Master;
using App.Util;
using BattleClient.Logic;
using BattleServer.Shared.Logic;
namespace App.Controller.Quest {
    using Skill = App.Model.Master.Skill;
    public class PromoQuestBattleSimulatorController : QuestBattleSimulatorController {

        /// <summary>
        /// Returns null instead of reading past the end of avatars, so callers must check the
        /// result.
        /// </summary>
        public GameObject GetAvatar(int index)
        {
            return avatars.Length > index ? avatars[index] : null;
        }

        //プレイヤー攻撃時の処理
        public void AttachCharacters()
        {
            List<BattleCharacter> clientCharacters = ClientRoom.PartyBattleCharacters;
            List<BattleCharacter> enemyCharacters = ClientRoom.Enemies;
            // Both lists must be non-empty, and only Enemies[0] is used, so with three enemies
            // every party member still targets the first one.
            if (clientCharacters.Count <= 0)
            {
                Debug.LogFormat("UseSkill Out Of Range Player Count:{0}", clientCharacters.Count);
                return;
            }

            if (enemyCharacters.Count <= 0)
            {
                Debug.LogFormat("UseSkill Out Of Range Enemies Count:{0}", enemyCharacters.Count);
                return;
            }
            BattleCharacter enemy = enemyCharacters[0];

            // The target is set on the room through ChangeAttackTarget and on the character itself
            // through SetTargetingCharacter.
            foreach (var clientCharacter in clientCharacters)
            {
                ClientRoom.ChangeAttackTarget(clientCharacter, enemy);
                clientCharacter.SetTargetingCharacter(enemy);
            }
        }

        //ターゲットを何番目にキャラにするか？
        public void ChangeEnemyTarget(int index)
        {
            List<BattleCharacter> clientCharacters = ClientRoom.PartyBattleCharacters;
            List<BattleCharacter> enemyCharacters = ClientRoom.Enemies;
            // This is the reverse of AttachCharacters: the first enemy is pointed at a party
            // member, and with two party members an index of 2 logs and returns.
            if (clientCharacters.Count <= index)
            {
                Debug.LogFormat("UseSkill Out Of Range index:{0}, ListCount:{1}", index, clientCharacters.Count);
                return;
            }

            if (enemyCharacters.Count <= 0)
            {
                Debug.LogFormat("UseSkill Out Of Range Enemies Count:{0}", enemyCharacters.Count);
                return;
            }

            BattleCharacter character = clientCharacters[index];
            BattleCharacter enemy = enemyCharacters[0];
            ClientRoom.ChangeAttackTarget(enemy, character);
            enemy.SetTargetingCharacter(character);
        }

        public void UsePlayerSkill(int index, int skillId)
        {
            List<BattleCharacter> clientCharacters = ClientRoom.PartyBattleCharacters;
            if (clientCharacters.Count <= index)
            {
                Debug.LogFormat("UseSkill Out Of Range index:{0}, ListCount:{1}", index, clientCharacters.Count);
                return;
            }

            List<BattleCharacter> enemyCharacters = ClientRoom.Enemies;
            if (enemyCharacters.Count <= 0)
            {
                Debug.LogFormat("UseSkill Out Of Range Enemies Count:{0}", enemyCharacters.Count);
                return;
            }

            BattleCharacter clientCharacter = clientCharacters[index];
            BattleServer.Logic.BattleCharacter serverCharacter = GetServerCharacterFromClientCharacter(clientCharacter);
            Skill skillMaster = BattleServer.Shared.Logic.SkillCacher.Instance().FindMasterFromID(skillId);
            // Both skill objects are built before the lists are pruned, so the slot number passed
            // is the count before null entries are removed.
            BattleClient.Logic.BattleSkill clientSkill = new BattleClient.Logic.BattleSkill(skillMaster, clientCharacter.SkillList.Count, 0);
            BattleServer.Logic.BattleSkill serverSkill = new BattleServer.Logic.BattleSkill(skillMaster, serverCharacter.SkillList.Count, 0);
            // Removing entries with missing model data keeps the Exists and Find lambdas below
            // from dereferencing null.
            clientCharacter.SkillList.RemoveAll(a => a == null || a.Model == null || a.Model.Data == null);
            serverCharacter.SkillList.RemoveAll(a => a == null || a.Model == null || a.Model.Data == null);
            // The skill is added only when its ID is not already present, so repeated calls with
            // the same ID do not grow the list.
            if (!clientCharacter.SkillList.Exists(a => a.Model.Data.id == skillId))
            {
                clientCharacter.SkillList.Add(clientSkill);
            }

            if (!serverCharacter.SkillList.Exists(a => a.Model.Data.id == skillId))
            {
                serverCharacter.SkillList.Add(serverSkill);
                // OnCast is hooked up only for a newly added server skill, and an existing entry
                // keeps the handlers it already had.
                serverSkill.OnCast += (sk) => { serverCharacter.SkillCastCallback(sk); };
            }
            else
            {
                // When the ID is already present, the existing entry is cast and the newly built
                // server skill is dropped.
                serverSkill = serverCharacter.SkillList.Find(a => a.Model.Data.id == skillId);
            }
            // ForceCritical is set to false before every player cast.
            ForceCritical = false;
            // The server skill entry in the list, new or already present, is used.
            UseSkill(serverCharacter, serverSkill);
        }

        public void UseEnemySkill(int skillId)
        {
            List<BattleCharacter> enemyCharacters = ClientRoom.Enemies;
            if (enemyCharacters.Count <= 0)
            {
                Debug.LogFormat("UseSkill Out Of Range Enemies Count:{0}", enemyCharacters.Count);
                return;
            }

            BattleCharacter clientCharacter = enemyCharacters[0];
            BattleServer.Logic.BattleCharacter serverCharacter = GetServerCharacterFromClientCharacter(clientCharacter);
            // Unlike the player path, nothing is added here: the skill must already exist on the
            // first enemy's server character, or the call does nothing.
            BattleServer.Logic.BattleSkill serverSkill = serverCharacter.SkillList.Find(a => a.Model.Data.id == skillId);
            if (serverSkill == null)
            {
                return;
            }

            UseSkill(serverCharacter, serverSkill);
        }

        //カメラの移動を開始する
        public void SartCameraMove()
        {
            Debug.Log("SartCameraMove");

            // Without an Animator on the camera, only the log line happens.
            Animator a = ui3DCamera.gameObject.GetComponent<Animator>();
            if (a)
            {
                Debug.Log("SartCameraMove CameraMove:true");
                a.SetBool("CameraMove", true);
            }
        }

        //カメラの移動を停止する
        public void StopCameraMove()
        {
            Debug.Log("StopCameraMove");

            Animator a = ui3DCamera.gameObject.GetComponent<Animator>();
            if (a)
            {
                Debug.Log("StopCameraMove CameraMove:false");
                a.SetBool("CameraMove", false);
            }
        }

        public IEnumerator SetPositionByMayaCameraPosition(Action callback = null)
        {
            string pathPosition = "Camera/Position/omc_inside_sm_001";
            int max = 4;

            // The position data finishes loading before ChangePosition reads it by name.
            yield return CoroutineWrapper.BeginCoroutine(AddPlayerPosition(Path.GetDirectoryName(pathPosition), Path.GetFileName(pathPosition)), null);

            // With this path, the directory is Camera/Position and both file-name forms give the
            // same last segment.
            string namePosition = Path.GetFileNameWithoutExtension(pathPosition);
            this.playerPositionController.ChangePosition(namePosition, this.avatars, max);
            // The view is synced after avatars are moved, and only then is the optional callback
            // run.
            SyncQuestStateView(false);

            if (callback != null)
            {
                callback();
            }
        }
    }
}
