/*
 * Keeps one avatar GameObject per user id and reuses it while its stored timestamp is not older
 * than the requested one. A user's avatar is either a soul monster model, loaded asynchronously
 * into an empty placeholder, or the human avatar prefab, which a coroutine builds. Create
 * registers the object through AddAvatarObject, which frees any earlier entry for that id, and
 * then records the timestamp. PutAvatarToScene and RemoveAvatarFromScene reparent the object and
 * toggle it, and WaitForBuilding polls the isLoading flag that the soul load clears. FreeAllAvatar
 * destroys every object, waits three frames, and then disposes cached artifact and avatar
 * resources except those the own user's avatar equips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Model.Artifact;
using App.Model.Master;
using App.Model.Users;
using App.Util;
using App.View.Common;
using App.View.Common.Bind;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using Sy.Util;
using UnityEngine;
using Object = UnityEngine.Object;
using Avatar = App.View.Common.Avatar;

namespace App.View.Actor
{
	using Npc = App.Model.Master.Npc;
	//--------------------------------------------------------------------------------
	public class AvatarCache:SySingleton<AvatarCache>
	{
		/// <summary>
		/// Pairs a cached object with the monster it was built from. A non-null monster tells
		/// FreeAvatarObject to release that monster's model and motion slots.
		/// </summary>
		class AvatarCacheData{
			public GameObject go;
			public Monster monster;
			public AvatarCacheData(GameObject go, Monster monster)
			{
				this.go = go;
				this.monster = monster;
			}
		}	
		/// <summary>
		/// Loaded in Awake. The human branch of Create instantiates avatarPrefab, and the soul
		/// branch parents animaShadowPrefab under the model's shadow location.
		/// </summary>
		private static GameObject avatarPrefab;
		private static GameObject animaShadowPrefab;
		/// <summary>
		/// Set when a soul model load starts and cleared in its callback. WaitForBuilding polls it
		/// every frame.
		/// </summary>
		private bool isLoading = false;
		private readonly Dictionary<int, AvatarCacheData> avatarList = new Dictionary<int, AvatarCacheData>();
		/// <summary>
		/// Written only the first time a uid passes through Create(UserStatus, ...), so a later cid
		/// for the same uid is ignored.
		/// </summary>
		private readonly Dictionary<int, int> dictUidToCid = new Dictionary<int, int>();
		/// <summary>
		/// Timestamp of the data each cached avatar was built from. FreeAvatarObject removes it
		/// together with the avatar entry.
		/// </summary>
		private readonly Dictionary<int, DateTime> timestampList = new Dictionary<int, DateTime>();
		/// <summary>
		/// Handles from CacheMonsterResources. ClearMonsterResources empties this list without
		/// disposing the handles.
		/// </summary>
		private readonly List<SyResources.Handle> cachedMonsterResources = new List<SyResources.Handle>();

		public AvatarCache()
		{
		}

		/**
		 * Awake
		 */
		private void Awake()
		{
			avatarPrefab = Resources.Load("InBuild/Avatar/AvatarModel") as GameObject;
			animaShadowPrefab = Resources.Load("InBuild/Avatar/AnimaShadow") as GameObject;
		}

		public int GetCidWithUid(int uid)
		{
			// The indexer throws KeyNotFoundException for a uid that never went through
			// Create(UserStatus, ...).
			return dictUidToCid[uid];
		}

		/**
		 * キャッシュを利用できるか
		 */
		public bool CanUseCache(UserStatus user, DateTime timestamp)
		{
			if (!timestampList.ContainsKey(user.uid))
			{
				return false;
			}
			// A zero-tick timestamp never matches, so a caller passing default(DateTime) gets a
			// fresh build.
			if (timestamp == new DateTime(0))
			{
				return false;
			}
			// Example: cached at 10:00, a request for 09:59 reuses the avatar, while a request for
			// 10:01 rebuilds it.
			return timestampList[user.uid] >= timestamp;
		}

		/**
		 * 作成して配置
		 */
		public GameObject CreateAndPut(UserStatus user, Transform parent, DateTime timestamp, bool forceUpdate = false, Action onComp = null)
		{
			// For a soul user, the returned object is the empty placeholder, and the model is
			// parented into it after loading.
			GameObject go = Create(user, false, timestamp, forceUpdate, onComp);
			PutAvatarToScene(user.uid, parent);
			return go;
		}

		/**
		 * 魂を抜いて作成
		 */
		public GameObject CreateNotSoul(UserStatus user, DateTime timestamp)
		{
			// notSoul skips the soul lookup, so the human prefab is built even if the user has a
			// soul set.
			return Create(user, true, timestamp);
		}

		/**
		 * ユーザー情報から作成
		 */
		public GameObject Create(UserStatus user, bool notSoul, DateTime timestamp, bool forceUpdate = false, Action onComp = null)
		{
			GameObject go;
			// A cache hit returns the existing object as it is: onComp is not called and the
			// timestamp is not changed.
			if (!forceUpdate && CanUseCache(user, timestamp))
			{
				// キャッシュを利用
				return GetAvatar(user.uid);
			}
			if (!dictUidToCid.ContainsKey(user.uid))
			{
				dictUidToCid[user.uid] = user.cid;
			}
			Npc soul = null;
			// A soul is looked up only when both its id and its level are positive.
			if (!notSoul && user.soul_id > 0 && user.soul_lv > 0)
			{
				soul = MasterCacher<NpcCacher, NpcBase>.Instance().FindFromIDAndLevel(user.soul_id, user.soul_lv);
			}

			if (soul != null)
			{
				// soul
				isLoading = true;
				// The placeholder is returned and registered at once, before the model exists.
				go = new GameObject();
				// The callback runs when the model handle finishes loading, then reads the prefab
				// back from the resource cache.
				CacheMonsterResources(soul, (handle) =>
				{
					Object cachePrefab = SyResources.FindCache(soul.GetResourcePath(), soul.GetResourceFileName());
					GameObject avatar = Instantiate(cachePrefab) as GameObject;
					ActorMonster actor = avatar.AddComponent<ActorMonster>();
					actor.SetAnima(soul, user);
					actor.LoadMotionAndSettings(soul.species);
					// A scale of zero in the master data is treated as 1.
					float scale = soul.scale == 0 ? 1f : soul.scale;
					actor.SetModelScale(scale);

					// シャドウの付与処理。
					CharacterEffectLocation location = avatar.GetComponent<CharacterEffectLocation>();
					if (location != null)
					{
						GameObject shadow = location.GetLocation(LocationType.shadow);
						UnityUtil.AddChild(shadow, animaShadowPrefab);
					}

					// If the placeholder created for this soul has been destroyed before the load
					// finished, the model is discarded.
					if (go == null)
					{
						Destroy(avatar);
						isLoading = false;
						return;
					}
					// Resetting the local transform puts the model at the placeholder's origin.
					avatar.transform.parent = go.transform;
					avatar.transform.localPosition = Vector3.zero;
					avatar.transform.localEulerAngles = Vector3.zero;
					avatar.transform.localScale = Vector3.one;

					AttachParts(soul, avatar);

					// Takes the placeholder's current layer, which PutAvatarToScene may already
					// have set to the parent's layer.
					UnityUtil.ChangeLayersRecursively(avatar.transform, go.layer);
					isLoading = false;
					if (onComp != null)
					{
						onComp();
					}
				});
			}
			else
			{
				// human
				go = Object.Instantiate<GameObject>(avatarPrefab);
				// The human avatar is built over several frames, and onComp is handed on to
				// Avatar.Build.
				CoroutineWrapper.BeginCoroutine(BuildUserAvatar(user, go, forceUpdate, onComp));
			}
			go.AddComponent<BindCharacterView>();
			// Freeing the old entry here also removes its timestamp, so the timestamp must be
			// written after this call.
			AddAvatarObject(user.uid, go, soul);

			timestampList[user.uid] = timestamp;
			return go;
		}

		/**
		 * モンスター情報から作成
		 */
		public GameObject Create(Monster monster, int userId, DateTime timestamp)
		{
			// A zero request timestamp reuses any cached entry here, because every stored
			// timestamp is at least zero.
			if (timestampList.ContainsKey(userId)
			    && timestampList[userId] >= timestamp)
			{
				// キャッシュを利用
				return GetAvatar(userId);
			}
			string path = monster.GetResourcePath();
			string fileName = monster.GetResourceFileName();
			// FindCache is synchronous, so the model must already be cached, for example through
			// CacheMonsterResources; otherwise this logs and returns null.
			SySingleton<SyResourcesSlot>.Instance.MonsterModel.Request(path);
			Object cachePrefab = SyResources.FindCache(path, fileName);
			if (cachePrefab == null)
			{
				DebugWrap.LogError(string.Format("not Cached Model => {0}/{1}", path, fileName));
				return null;
			}

			GameObject go = Instantiate(cachePrefab) as GameObject;
			ActorMonster actor = go.AddComponent<ActorMonster>();
			float scale = monster.scale == 0 ? 1f : monster.scale;
			actor.SetModelScale(scale);
			go.AddComponent<BindCharacterView>();
			AttachParts(monster, go);
			// No monster is passed, so FreeAvatarObject will not release this model's slots for
			// this entry.
			AddAvatarObject(userId, go);
			// The previous timestamp was removed by AddAvatarObject, so a zero timestamp leaves
			// the entry without one, and the next call rebuilds it.
			if (timestamp.Ticks != 0)
			{
				timestampList[userId] = timestamp;
			}
			return go;
		}

		/**
		 * 表示物が作成完了するまで待つ
		 */
		public IEnumerator WaitForBuilding(int userId)
		{
			// Yields one frame at a time until the soul load callback clears the flag.
			while (isLoading)
			{
				yield return 0;
			}
			GameObject go = GetAvatar(userId);
			var viewAvatar = go.GetComponentInChildren<Avatar>();
			// A soul model has no Avatar component to wait on, so the wait ends here.
			if (viewAvatar == null)
			{
				yield break;
			}
			yield return CoroutineWrapper.BeginCoroutine(viewAvatar.WaitForBuildEnd(), viewAvatar);
		}
		//--------------------------------------------------------------------------------

		/**
		 * ユーザーの表示を構築
		 */
		public IEnumerator BuildUserAvatar(UserStatus user, GameObject go, bool forceUpdate = false, Action onComp = null)
		{
			Dictionary<string, App.Model.Artifact.Artifact> artifacts = user.dress;
			App.Model.Avatar avatar = user.avatar;
			int jobId = user.job_id;

			// Passed negated as Build's last argument, so that argument is true for every user
			// except the own one.
			bool isOwnUser = user.uid == Global.UserService.OwnUser.uid;

			Avatar viewAvatar = go.GetComponentInChildren<Avatar>();
			yield return viewAvatar.Build(artifacts, avatar, jobId, onComp, forceUpdate, !isOwnUser);

			// Poses are applied only after Build finishes, because they override motions on the
			// built ActorCommon.
			yield return PoseSetting(user, go); // アバターの持っているポーズ設定を出来上がり後に付与するよう修正
		}

		/**
		 * アバター全体にタッチイベントハンドラを設定する
		 */
		public void SetTouchEventHandler(GameObject go, string eventName, GameObject eventHandler, float collisionHeight)
		{
			if (go == null)
			{
				return;
			}
			UIButtonMessage button = go.GetComponent<UIButtonMessage>();
			if (button == null)
			{
				button = go.AddComponent<UIButtonMessage>();
			}
			button.functionName = eventName;
			button.target = eventHandler;
			BoxCollider collider = go.GetComponent<BoxCollider>();
			if (collider == null)
			{
				collider = go.AddComponent<BoxCollider>();
			}
			// The box is 3 wide and 3 deep with its bottom at the object's origin. Example: a
			// height of 2 gives a center y of 1 and spans y 0 to 2.
			collider.size = new Vector3(3f, collisionHeight, 3f);
			collider.center = new Vector3(0f, collisionHeight / 2f, 0f);
		}

		/**
		 * アバター全体にタッチイベントハンドラを設定する
		 */
		public void SetTouchEventHandler(int userID, string eventName, GameObject eventHandler, float collisionHeight)
		{
			SetTouchEventHandler(GetAvatar(userID), eventName, eventHandler, collisionHeight);
		}

		private AvatarCacheData GetCacheData(int userID)
		{
			AvatarCacheData data;
			// TryGetValue leaves data null for an unknown id.
			avatarList.TryGetValue(userID, out data);
			return data;
		}

		/**
		 * アバター取得
		 */
		public GameObject GetAvatar(int userID)
		{
			if (!avatarList.ContainsKey(userID))
			{
				return null;
			}
			return avatarList[userID].go;
		}

		public int GetUid(GameObject go)
		{
			// A linear scan over all entries. With no match, the default pair's key of 0 is
			// returned.
			return avatarList.FirstOrDefault((a) => a.Value.go == go).Key;
		}

		/**
		 * アバター登録
		 */
		public void AddAvatarObject(int userID, GameObject avatar, Monster monster = null)
		{
			GameObject old = GetAvatar(userID);
			// Re-registering the same object is a no-op, so it does not free itself.
			if (old == avatar)
			{
				return;
			}

			FreeAvatarObject(userID);
			// Passing null only clears the existing entry.
			if (avatar != null)
			{
				// The object survives scene loads. MigrateAvatar reparents it afterwards.
				UnityEngine.Object.DontDestroyOnLoad(avatar);
				avatarList[userID] = new AvatarCacheData(avatar, monster);
			}
		}

		/**
		 * 保持しているアバター情報を解放
		 */
		public IEnumerator FreeAllAvatar()
		{
			// The keep list is read before the objects are destroyed, because it inspects the own
			// avatar's equipment.
			var keeplist = GetKeepList();

			SySingleton<AvatarCache>.Instance.FreeAvatarObjectAll();
			// Destroy takes effect at the end of a frame, so waiting a few frames lets the objects
			// go before their resources are disposed.
			yield return null;
			yield return null;
			yield return null;
			SySingleton<AvatarCache>.Instance.FreeAvatarResourcesAll(keeplist);
		}

		private void FreeAvatarObjectAll()
		{
			// The keys are copied first because FreeAvatarObject removes entries during the loop.
			int[] ids = avatarList.Keys.ToArray();
			foreach (int id in ids)
			{
				FreeAvatarObject(id);
			}
		}

		// 残しておきたいリソースのパスのリストを返す
		public Dictionary<string, object> GetKeepList()
		{
			int ownId = Global.UserService.OwnUser.uid;

			var keeplist = new Dictionary<string, object>();
			int[] ids = avatarList.Keys.ToArray();
			foreach (int id in ids)
			{
				// Only the own user's entry adds resources to the keep list.
				if (id != ownId)
				{
					continue;
				}
				// Looks only on the root object, so a soul placeholder without an Avatar component
				// is skipped.
				var avatar = GetAvatar(id).GetComponent<Avatar>();
				if (avatar == null)
				{
					continue;
				}
				foreach (string equip in avatar.GetEquipListStrings())
				{
					if (!keeplist.ContainsKey(equip))
					{
						// The values are unused; the dictionary serves as a set of paths.
						keeplist.Add(equip, null);
					}
				}

			}
			return keeplist;
		}

		public void FreeAvatarResourcesAll(Dictionary<string, object> dontdestroylist)
		{
			string[] destroylist = new[] {
				"artifact/prefab",
				"artifact/texture",
				"avatar/emotion",
				"avatar/hair",
				"avatar/extramotion",
			};
			var cache = SySingleton<SyResources>.Instance.GetCacheList();
			for (int i = cache.Count - 1; i >= 0; --i)
			{
				// A cache entry is disposed when its path starts with one of these prefixes and no
				// keep-list path equals it exactly.
				bool isTarget = destroylist.Any((f) => cache[i].path.StartsWith(f));
				isTarget &= dontdestroylist.Keys.All((d) => d != cache[i].path);
				if (isTarget)//最低限にしておこう。
				{
					cache[i].Dispose();
				}
				}
		}

		/**
		 * アバター解放
		 */
		public void FreeAvatarObject(int userID)
		{
			AvatarCacheData data = GetCacheData(userID);
			if (data == null)
			{
				return;
			}

			// Releases the model and motion slots that were requested for this monster.
			if (data.monster != null)
			{
				SySingleton<SyResourcesSlot>.Instance.MonsterModel.Destroy(data.monster.GetResourcePath());

				// Example: species "wolf" gives the motion path "Monster/Motion/wolf".
				string motionPath = BattleServer.Shared.Util.Util.PathCombine("Monster/Motion", data.monster.species);
				SySingleton<SyResourcesSlot>.Instance.MonsterMotion.Destroy(motionPath);
			}

			avatarList.Remove(userID);
			timestampList.Remove(userID);
			// The entry is dropped even if Unity has already destroyed the object.
			if (data.go == null)
			{
				return;
			}

			// Deactivating first hides the object in the current frame, since Destroy is deferred.
			SetActive(data.go, false);
			Destroy(data.go);
		}

		/**
		 * アバターを親に出現させる。
		 */
		public void PutAvatarToScene(int userID, Transform parent)
		{
			GameObject go = GetAvatar(userID);
			if (go == null)
			{
				return;
			}
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			// With a null parent, the object's existing layers are kept.
			if (parent != null)
			{
				UnityUtil.ChangeLayersRecursively(go.transform, parent.gameObject.layer);
			}
			// コントローラーを無効化
			ViewBase[] views = go.GetComponentsInChildren<ViewBase>(true);
			foreach (var view in views)
			{
				// Clears any controller left from the object's previous placement.
				view.ResetController();
			}
			// Avatars with an Avatar component are toggled through SetAvatarActive instead of
			// GameObject.SetActive.
			SetActive(go, true);
		}

		/**
		 * アバターをシーンから削除
		 */
		public void RemoveAvatarFromScene(int userID)
		{
			GameObject go = GetAvatar(userID);
			if (go == null)
			{
				return;
			}
			SetActive(go, false);
			go.transform.parent = null;
		}

		/**
		 * アバター反復
		 */
		public void Iterator(Action<int, GameObject> action)
		{
			// Walks the entries by index from last to first and skips null values.
			for (int i = avatarList.Count - 1; i >= 0; --i)
			{
				var kvp = avatarList.ElementAt(i);
				if (kvp.Value == null)
				{
					continue;
				}
				action(kvp.Key, kvp.Value.go);
			}
		}

		/**
		 * シーンを切り替えるときに呼び出し。親子関係を補正
		 */
		public void MigrateAvatar()
		{
			foreach (var pair in avatarList.Values)
			{
				if (pair.go == null)
				{
					continue;
				}
				// Moves every cached object under the shared parent with a zeroed position and
				// unit scale. Rotation is left unchanged.
				pair.go.transform.parent = GameObjectCacher.Parent.transform;
				pair.go.transform.localPosition = Vector3.zero;
				pair.go.transform.localScale = Vector3.one;
			}
		}

		/**
		 * アクティブ化
		 */
		private void SetActive(GameObject obj, bool active)
		{
			Avatar avatar = obj.GetComponent<Avatar>();
			if (avatar == null)
			{
				obj.SetActive(active);
			}
			else
			{
				avatar.SetAvatarActive(active);
			}
		}

		/**
		 * アニメーションここでやりたいんだけど……
		 */
		public IEnumerator PoseSetting(UserStatus user, GameObject go)
		{
			// Poses need both a pose list and a main weapon, because the weapon master's type and
			// subtype choose the clips.
			if (user.poses == null)
			{
				yield break;
			}
			App.Model.Artifact.Artifact weapon;
			if (!user.artifacts.TryGetValue(App.Model.Master.Artifact.Position.mainweapon.ToString(), out weapon))
			{
				yield break;
			}
			App.Model.Master.Artifact master = weapon.Master;
			ActorCommon actor = go.GetComponentInChildren<ActorCommon>();
			if (actor == null)
			{
				yield break;
			}

			// The idle clip loads first and the tap clip second. A missing clip leaves that motion
			// as it was.
			yield return CoroutineWrapper.BeginCoroutine(LoadPoseClip("MenuIdle", master.type, master.subtype, user.poses, (clip) =>
			{
				if (clip != null)
				{
					actor.OverrideMotion("_menuIdle", clip);
				}
			}));
			yield return CoroutineWrapper.BeginCoroutine(LoadPoseClip("MenuTapAction", master.type, master.subtype, user.poses, (clip) =>
			{
				if (clip != null)
				{
					actor.OverrideMotion("_menuAction", clip);
				}
			}));
		}

		/**
		 * ポーズの読み込み(Animation Clip)
		 */
		public IEnumerator LoadPoseClip(string motionType, App.Model.Master.Artifact.Type type, App.Model.Master.Artifact.SubType subType, int[] ids, Action<AnimationClip> callback)
		{
			// When no pose matches the motion type, weapon type and subtype among the user's ids,
			// the callback is never called.
			var pose = MasterCacher<PoseCacher, App.Model.Master.Pose>.Instance().FindFromIDs(motionType, type, subType, ids);
			if (pose != null)
			{
				// Clips come from "avatar/extramotion/<motion>", a prefix that
				// FreeAvatarResourcesAll disposes.
				string path = BattleServer.Shared.Util.Util.PathCombine("avatar/extramotion", pose.motion);
				yield return CoroutineWrapper.BeginCoroutine(SyResources.Load(path, false, (h) =>
				{
					var clip = h.GetObject<AnimationClip>(pose.motion, true);
					callback(clip);
				}), this);
			}
		}

		/**
		 * 装備を構築
		 */
		public void AttachParts(Monster monster, GameObject go)
		{
			if (monster == null || monster.attachments == null)
			{
				return;
			}
			foreach (MonsterAttach attach in monster.attachments)
			{
				AttachPartsLoad(attach, go);
			}
		}

		/**
		 * 装備を読み込み
		 */
		private void AttachPartsLoad(MonsterAttach attach, GameObject go)
		{
			string fileName;
			string directoryName;
			// A path starting with "effect/" (in any case) loads the whole directory with an empty
			// file name. Otherwise the path is split, e.g. "model/weapon/sword" becomes directory
			// "model/weapon" and file "sword".
			if (attach.path.ToLower().StartsWith("effect/"))
			{
				directoryName = attach.path;
				fileName = string.Empty;
			}
			else
			{
				directoryName = Path.GetDirectoryName(attach.path);
				fileName = Path.GetFileName(attach.path);
			}
			SyResources.LoadRequest(directoryName, false, (h) =>
			{
				// This checks the avatar passed in.
				if (go == null)
				{
					// Scene切替等で既にアバター自体破棄されてる場合なにもしない。
					return;
				}
				var obj = h.GetObject(fileName, true);
				if (obj == null)
				{
					DebugWrap.LogErrorFormat("file is null. directoryName:{0}, fileName:{1}", directoryName, fileName);
					return;
				}
				Type type = obj.GetType();
				// Only a GameObject or an ArtifactIntegrateObject can become a part.
				if (type != typeof(GameObject) && type != typeof(ArtifactIntegrateObject))
				{
					DebugWrap.LogError("wrong type: " + type + " : " + attach.path);
					return;
				}

				GameObject prefab = type == typeof(GameObject)
					? h.GetObject<GameObject>(fileName, true)
					: h.GetObject<ArtifactIntegrateObject>(fileName, true).GetModel(attach.name);
				if (prefab != null)
				{
					GameObject part = Instantiate<GameObject>(prefab);
					GameObject posParent = UnityUtil.FindRecursively(go, attach.bone);
					// If the named bone is not found, the part is placed under the root instead.
					part.transform.parent = posParent != null ? posParent.transform : go.transform;
					// offset, rotate and scale are each read as three-element arrays.
					part.transform.localPosition = new Vector3(attach.offset[0], attach.offset[1], attach.offset[2]);
					part.transform.localEulerAngles = new Vector3(attach.rotate[0], attach.rotate[1], attach.rotate[2]);
					part.transform.localScale = new Vector3(attach.scale[0], attach.scale[1], attach.scale[2]);
					UnityUtil.ChangeLayersRecursively(part.transform, go.layer);

					if (type == typeof(ArtifactIntegrateObject))
					{
						// Integrated parts also get that object's textures applied to the new
						// instance.
						AvatarAbstract.ApplyTexture(part, h.GetObject<ArtifactIntegrateObject>(fileName, true).GetTextureList());
					}
				}
			});
		}

		// キャッシュ管理モンスター リソース関連
		public int CachedMonsterCount { get { return cachedMonsterResources.Count; } }
		public void CacheMonsterResources(Monster monster, Action<SyResources.Handle> callback = null)
		{
			string path = monster.GetResourcePath();
			// This slot request pairs with MonsterModel.Destroy in FreeAvatarObject.
			SySingleton<SyResourcesSlot>.Instance.MonsterModel.Request(path);
			cachedMonsterResources.Add(SyResources.LoadRequest(path, false, callback));
		}
		public void ClearMonsterResources()
		{
			// 呼び出したSC起動時から、別SCに移動した時くらいは空っぽにしておかないとね。
			cachedMonsterResources.Clear();
		}
	}
}
