 /*
  * Runs an endless showcase of monster avatars for a labyrinth area. SetData stamps the request
  * time and starts _SetData. _SetData waits for any earlier setup to finish, frees all previously
  * loaded avatars and resource slots, loads model and motion for each monster, then starts Loop.
  * Loop shows one monster at a time, then re-queues it and restarts itself. currentAreaId and
  * startDateTime together act as a token: any setup or loop started by an older SetData call ends
  * at its next check.
  */
 using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sy.Util;
using BattleServer.Shared.Logic;
using App.Model.Master;
using App.Util;
using App.View.Actor;

namespace App.View.Quest
{
	public class LabyrinthMonsterView : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.UI.Text monster_name;
		[SerializeField]
		private UnityEngine.UI.Text description;
		[SerializeField]
		private Transform monsterTransform;

		private int currentAreaId;
		private DateTime startDateTime;
		/// <summary>
		/// Set while a _SetData run is freeing or loading, so a later run spins at its start until
		/// this one clears it.
		/// </summary>
		private bool isWaiting;

		public void SetData (int area_id, int[] monster_ids, DateTime datetime)
		{
			// Set synchronously before the coroutine starts, so loops of a previous call already
			// fail their token check on their next pass.
			startDateTime = datetime;
			CoroutineWrapper.BeginCoroutine (
				_SetData (area_id, monster_ids, datetime)
				);
		}

		private IEnumerator _SetData (int area_id, int[] monster_ids, DateTime datetime)
		{
			while (isWaiting) {
				yield return 0;
			}
			isWaiting = true;

			yield return CoroutineWrapper.BeginCoroutine (
				FreeMonsterModels ()
				);
			currentAreaId = area_id;

			// With no monsters, the old avatars are still freed, but nothing is shown and no loop
			// starts.
			if (monster_ids.Length == 0) {
				isWaiting = false;
				yield break;
			}

			// This LINQ query is deferred. SetupMonsterModels and the Queue constructor each
			// enumerate it, so Monster.Create runs once per enumeration. Each id needs a
			// MonsterLevels entry with the same id, or First throws.
			IEnumerable<Monster> monsters = monster_ids.Select (id => new { 
				monster = MasterCacher<MonsterCacher,MonsterBase>.Instance ().FindFromID (id),
				monsterLevel = MasterCacher<MonsterCacher,MonsterBase>.Instance ().MonsterLevels.Where (monsterLevel => monsterLevel.id == id).First ()
			})
				.Select (n => Monster.Create (n.monster, n.monsterLevel));

			isWaiting = true;
			yield return CoroutineWrapper.BeginCoroutine (
				SetupMonsterModels (monsters)
				);
			isWaiting = false;

			// Rotation order follows monster_ids.
			Queue<Monster> monsterQueue = new Queue<Monster> (monsters);

			// 他のデータセットを始めていたら再生しない
			if (currentAreaId != area_id || startDateTime != datetime) {
				yield break;
			}

			CoroutineWrapper.BeginCoroutine (
				Loop (area_id, monsterQueue, datetime),
				this
			);
		}

		/// <summary>
		/// Releases every cached avatar and both monster resource slots when the view goes away.
		/// </summary>
		private void OnDestroy ()
		{
			CoroutineWrapper.BeginCoroutine (
				FreeMonsterModels ()
			);
		}

		private IEnumerator SetupMonsterModels (IEnumerable<Monster> monsters)
		{
			foreach (Monster monster in monsters) {
				// Local count of pending reserve callbacks; the wait ends only after both have fired.
				int pending = 2;
				Action<Sy.Util.SyResources.Handle> onLoadAvatarMotion = (handle) => {
					// The avatar is created once its motion has loaded and is kept inactive until
					// Loop displays it.
					GameObject avatar = SySingleton<AvatarCache>.Instance.Create (monster, monster.id, DateTime.Now);
					avatar.SetActive (false);
					pending--;
				};

				Action<Sy.Util.SyResources.Handle> onLoadAvatar = (handle) => {
					pending--;
				};

				SySingleton<SyResourcesSlot>.Instance.MonsterMotion.Reserve (
					"MonsterBattle", 
					monster.species, 
					-1, 
					onLoadAvatarMotion
				);

				SySingleton<SyResourcesSlot>.Instance.MonsterModel.Reserve (
					"AvatarBattle", 
					monster.species, 
					-1, 
					onLoadAvatar
				);

				// Each monster's two reservations finish before the next monster's begin, so
				// loading is sequential.
				while (pending > 0) {
					yield return 0;
				}
			}
		}

		private IEnumerator Loop (int area_id, Queue<Monster> monsters, DateTime datetime)
		{
			if (currentAreaId != area_id || datetime != startDateTime) {
				yield break;
			}

			Monster monster = monsters.Dequeue ();

			GameObject go = SySingleton<AvatarCache>.Instance.GetAvatar (monster.id);

			// A missing avatar ends the rotation for this data set; no further Loop is scheduled.
			if (go == null) {
				yield break;
			}

			go.SetActive (true);

			// Parks the avatar far from the view while its motion and idle action are set up,
			// before PutAvatarToScene places it under monsterTransform.
			go.transform.localPosition = Vector3.one * 99999;

			ActorMonster actor = go.GetComponent <ActorMonster> ();

			actor.LoadMotionAndSettings (monster.species, null);
			actor.SetInitialActionType (ActorCommon.ActionType.Idle);
			yield return new WaitForEndOfFrame ();
			// The render transform for this monster sets the shared anchor's position, rotation
			// and scale before the avatar is attached to it.
			RenderTransform trans = LabyrinthMonsterTransformObject.GetRenderTransform (monster);

			monsterTransform.localPosition = trans.position;
			monsterTransform.rotation = Quaternion.Euler (trans.rotation);
			monsterTransform.localScale = trans.scale;

			SySingleton<AvatarCache>.Instance.PutAvatarToScene (monster.id, monsterTransform);

			monster_name.text = monster.name;
			description.text = monster.description;

			// Each monster stays on screen for 8 seconds.
			yield return new WaitForSeconds (8);

			if (go != null) {
				go.SetActive (false);
			}

			// Moves the shown monster to the back, making the rotation cyclic: a queue A, B, C
			// shows A, then continues as B, C, A.
			monsters.Enqueue (monster);
			CoroutineWrapper.BeginCoroutine (
				Loop (area_id, monsters, datetime),
				this
			);
		}

		/// <summary>
		/// Waits for every avatar to be freed before clearing monster resources and destroying the
		/// model and motion slots, then unloads unused assets and forces a GC.
		/// </summary>
		private static IEnumerator FreeMonsterModels ()
		{
			yield return CoroutineWrapper.BeginCoroutine (
				SySingleton<AvatarCache>.Instance.FreeAllAvatar ()
			);
			SySingleton<AvatarCache>.Instance.ClearMonsterResources ();
			SySingleton<SyResourcesSlot>.Instance.MonsterModel.Destroy ();
			SySingleton<SyResourcesSlot>.Instance.MonsterMotion.Destroy ();
			yield return Resources.UnloadUnusedAssets ();
			GC.Collect ();
		}
	}
}
