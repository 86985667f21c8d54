/*
 * Loads and shows an NPC model under this GameObject, replacing any earlier one. Build asks
 * NeedUpdate whether the NPC id changed. On a change it clears the old model and its cached
 * resource, loads the new prefab and attaches it as a child, then runs the face, eye, mouth,
 * colour and motion setup from the base avatar class. The npc field is shared state: ClearModel
 * reads it to know which resource to release, so it must still hold the old NPC while clearing.
 */
using App.Model.Master;
using App.Util;
using App.View.Common.Bind;
using BattleServer.Shared.UnityWrap;
using System.Collections;
using Sy.Util;
using UnityEngine;

namespace App.View.Common
{
	public class Npc : AvatarAbstract
	{
		private GameObject npcObject;
        private AvatarNpc npc;
		
        private BindCharacterView _bindCharacterView;
        /// <summary>
        /// Looked up lazily and cached. Unity's null check treats a missing component as null, so
        /// the lookup repeats on each access while no BindCharacterView is attached.
        /// </summary>
        private BindCharacterView bindCharacterView
        {
            get
            {
                if (_bindCharacterView == null)
                {
                    _bindCharacterView = GetComponent<BindCharacterView>();
                }
                return _bindCharacterView;
            }
        }

        protected override bool needSettings
		{
			get
			{
				return false;
			}
		}
		
		public IEnumerator Build(AvatarNpc npc, System.Action onComplete = null, bool isLoadVoice = true)
		{
			// NeedUpdate overwrites this.npc on a change, so the old value is saved here and
			// restored before ClearModel releases the previous NPC's resource. An unchanged id
			// ends the coroutine without calling onComplete.
			var previousNpc = this.npc;
			if (!NeedUpdate(npc))
			{
				yield break;
			}

			this.npc = previousNpc;
			ClearModel();
			this.npc = npc;

			avatar = npc.avatar;

            UpdateArtifacts(npc.equipment.artifacts);

			if (!string.IsNullOrEmpty(npc.avatar.voice) && isLoadVoice)
			{
				SySingleton<SyResourcesSlot>.Instance.Voice.Request(BattleServer.Shared.Util.Util.PathCombine("audio/voice", npc.avatar.voice));
			}
			SySingleton<SyResourcesSlot>.Instance.Npc.Request(npc.GetResourcePath());
			yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.Load(npc.GetResourcePath(), false, (handle) => { }));

			var npcobj = Sy.Util.SyResources.FindCache<GameObject>(npc.GetResourcePath(), npc.GetResourceFileName());

			// If the prefab is not in the cache, nothing is attached and onComplete is not
			// invoked, but the final wait still runs.
			if (npcobj != null)
			{
				npcObject = UnityUtil.AddChild(gameObject, npcobj);

				actor = npcObject.GetComponent<App.View.Actor.ActorAvatar>();

				AdjustHandModel();
				SetFaceMesh(npcObject);
				CoroutineWrapper.BeginCoroutine(SetEye(Emotion));
				CoroutineWrapper.BeginCoroutine(SetMouth(Emotion));
				SetSkinColor();
				SetEyeColor();
				SetHairColor();
				var anm = npcObject.GetComponent<Animator>();
				var anim = Sy.Util.SyResources.FindCache<RuntimeAnimatorController>(npc.GetResourcePath(), npc.GetResourceFileName());
				actor.BuildMotion(anim, needSettings);
				CoroutineWrapper.BeginCoroutine(ChangeAnimatorController());

				if (bindCharacterView != null)
				{
					bindCharacterView.UpdateView();
				}

				if (onComplete != null)
				{
					onComplete();
				}
			}

            // The coroutine ends only after SyResources reports that loading has finished.
            yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.WaitForLoadEnd());
		}

		private bool NeedUpdate(AvatarNpc npc)
		{
			// True for the first NPC or for a different id; rebuilding with the same id keeps the
			// current model.
			var needUpdate = this.npc == null || this.npc.id != npc.id;

			if (needUpdate)
			{
				this.npc = npc;
			}

			return needUpdate;
		}
		
		protected override void ClearModel()
		{
			base.ClearModel();

			if (npc != null)
			{
				SySingleton<SyResourcesSlot>.Instance.Npc.Destroy(npc.GetResourcePath());
			}
			
			if (npcObject != null)
			{
				Destroy(npcObject);
				npcObject = null;
			}
		}
		
		/// <summary>
		/// Yields one frame and does nothing else.
		/// </summary>
		protected override IEnumerator ChangeAnimatorController()
		{
			yield return 0;
		}
	}
}
