/*
 * Renders a raid-boss monster into a RenderTexture for display in the UI. Initialize destroys any
 * previous actor, creates the child camera's target texture on the first call only, and requests
 * the monster's resources asynchronously. When they arrive, BuildAvatar instantiates the model as
 * a child, adds an ActorMonster and applies the per-monster transform. Once the motions and
 * settings load, the optional RawImage is shown again. The returned texture can be assigned at
 * once but shows the model only after loading, and OnDestroy releases it.
 */
namespace App.View.Guild
{
	using App.Model.Master;
	using App.Util;
	using App.View.Actor;
	using App.View.Common;
	using BattleServer.Shared.Logic;
	using Sy.Util;
	using UnityEngine;
	using UnityEngine.Rendering;
	using UnityEngine.UI;

	public class GuildEventRaidBossView : MonoBehaviour
	{
		/// <summary>
		/// The current boss actor, replaced on every Initialize call.
		/// </summary>
		[HideInInspector]
		public ActorMonster actor;

		private Camera bossCamera;

		/// <summary>
		/// Valid only after Initialize has found the camera and given it a texture.
		/// </summary>
		public RenderTexture Texture
		{
			get
			{
				return this.bossCamera.targetTexture;
			}
		}

		public RenderTexture Initialize(int monsterId, int width, int height, RawImage image = null)
		{
			// Hidden while loading; the callback after LoadMotionAndSettings shows it again.
			if (image != null)
			{
				image.gameObject.SetActive(false);
			}

			if (this.actor != null)
			{
				Object.Destroy(this.actor.gameObject);
			}

			// The size and name of the texture are fixed by the first call; later calls with
			// another width, height or monsterId reuse the same texture.
			if (this.bossCamera == null)
			{
				this.bossCamera = base.GetComponentInChildren<Camera>();
				this.bossCamera.fieldOfView = 45f;
				RenderTexture renderTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
				renderTexture.name = monsterId.ToString();
				renderTexture.Create();
				this.bossCamera.targetTexture = renderTexture;
			}

			MonsterBase monsterBase = MasterCacher<MonsterCacher, MonsterBase>.Instance().FindFromID(monsterId);
			Monster monster = Monster.Create(monsterBase, null);
			string resourcePath = monster.GetResourcePath();
			string resourceFileName = monster.GetResourceFileName();
			// The model is requested through the resource slot and its path loaded; the callback
			// builds the avatar once the handle is ready.
			SySingleton<SyResourcesSlot>.Instance.MonsterModel.Request(resourcePath, false, null);
			SyResources.LoadRequest(resourcePath, delegate(SyResources.Handle handle)
			{
				GameObject content = this.BuildAvatar(handle.GetObject<GameObject>(resourceFileName, true), monster);
				base.gameObject.SetActive(true);
				this.actor.LoadMotionAndSettings(monster.species, delegate
				{
					if (image != null)
					{
						image.gameObject.SetActive(true);
					}
				});
			});
			return this.bossCamera.targetTexture;
		}

		private void OnDestroy()
		{
			if (this.bossCamera != null)
			{
				RenderTexture targetTexture = this.bossCamera.targetTexture;
				targetTexture.Release();
			}
		}

		private GameObject BuildAvatar(Object prefab, Monster monster)
		{
			// The model becomes a child of this object and is moved recursively onto this object's
			// layer.
			GameObject gameObject = UnityUtil.AddChild(base.gameObject, prefab as GameObject);
			this.actor = gameObject.AddComponent<ActorMonster>();
			// The center node is looked up under the model's first child; when it is absent, the
			// actor keeps its default.
			Transform transform = gameObject.transform.GetChild(0).Find("root/scale/center");
			if (transform != null)
			{
				this.actor.CenterNode = transform;
			}

			UnityUtil.ChangeLayersRecursively(gameObject.transform, base.gameObject.layer);
			gameObject.SetActive(true);
			CharacterEffectLocation component = this.actor.GetComponent<CharacterEffectLocation>();
			// Parts are attached only when the actor's object carries a CharacterEffectLocation.
			if (component != null)
			{
				SySingleton<AvatarCache>.Instance.AttachParts(monster, base.gameObject);
			}

			this.actor.isShowAppearEffect = false;
			RenderTextureTransform renderTextureTransform = GuildEventMonsterModelTransformListObject.GetRenderTextureTransform(monster.id);
			// Without a registered transform for this monster id, the model keeps the prefab's
			// placement.
			if (renderTextureTransform != null)
			{
				gameObject.transform.localPosition = renderTextureTransform.pos;
				gameObject.transform.rotation = Quaternion.Euler(renderTextureTransform.rot);
				gameObject.transform.localScale = renderTextureTransform.scale;
			}

			return gameObject;
		}
	}
}
