/*
 * Builds a layered character avatar from equipment data and shows it once it is complete. A build
 * coroutine loads the default part resources, places each part's mesh under a base model, and
 * decides which overlapping body/arm and foot/leggings sub-meshes are shown. It then merges the
 * equipment meshes into the base skinned renderer, textured by one dyed 512x512 atlas. Builds wait
 * behind any running build through IsBuilding, and only reload and recombine when artifacts
 * changed or the caller forces it. Combine depends on AddCombineObject filling four parallel work
 * lists that GetAtlasUv reads in the same order, and ClearCombineWork empties them afterwards.
 * Each frame, LateUpdate copies the actor's neck and head transforms onto the separately placed
 * face model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using App.Model.Master;
using App.Util;
using App.View.Actor;
using Sy.Util;
using App.View.Common.Bind;
using BattleServer.Shared.UnityWrap;
using Hair = App.Model.Master.Artifact.Hair;
using Position = App.Model.Master.Artifact.Position;

namespace App.View.Common
{
	public class Avatar : AvatarAbstract
	{
		/// <summary>
		/// LateUpdate applies this to the actor's neck node on every axis each frame, so the head
		/// is drawn at 80% size.
		/// </summary>
		public const float HeadScale = 0.8f;
		private const float MIN_EFFECT_TIME = 1f;
		protected const string COMBINE_OBJECT_NAME = "CombineObject";
		protected const string LOADING_EFFECT_NAME = "ui_charactor_appear_oneshot";
		protected const string JOBCHANGE_EFFECT_NAME = "ui_job_change";
		/// <summary>
		/// Passed to AvatarAtlasMaker.Combine after truncating to int, giving a 512 by 512 atlas.
		/// </summary>
		private static readonly Vector2 AtlasSize = new Vector2(512, 512);
		/// <summary>
		/// Parts whose meshes are merged into the single combined renderer. The order fixes the
		/// order of the combine instances and therefore the vertex ranges GetAtlasUv maps. Face and
		/// Hair are not listed, so they keep their own renderers.
		/// </summary>
		public static ModelType[] CombineTexturePosition = new ModelType[]{ ModelType.Head, ModelType.Body, ModelType.Leggings, ModelType.Arm, ModelType.Foot};
		/// <summary>
		/// Combine gives types in this list a dyed texture and copies the renderer texture for any
		/// other type. It holds the same five types as CombineTexturePosition, so every combined
		/// part takes the dye branch.
		/// </summary>
		public static ModelType[] StainTexturePosition = new ModelType[]{ ModelType.Head, ModelType.Body, ModelType.Leggings, ModelType.Arm, ModelType.Foot};

		/// <summary>
		/// Root under which part meshes are placed. Its first SkinnedMeshRenderer supplies the
		/// reference skeleton, and BuildCore exits at once if this is null.
		/// </summary>
		[SerializeField]
		protected GameObject baseModel;

		/// <summary>
		/// Skin colour of the last finished build, compared against the avatar by
		/// needTextureCombine.
		/// </summary>
		protected int currentSkin;

		protected GameObject faceModel;
		protected GameObject hairModel;
		protected GameObject headModel;
		protected GameObject armModel;
		protected GameObject bodyModel;
		protected GameObject legginsModel;
		protected GameObject footModel;
		/// <summary>
		/// First renderer under baseModel, hidden in Awake. Part bones are matched to its bones by
		/// name, and Combine reuses this renderer as the combined one.
		/// </summary>
		private SkinnedMeshRenderer baseSkinMesh;
		// 結合後のskinnedMeshRenderer
		private SkinnedMeshRenderer combineSkinMesh;
		// 前回結合で生成したMeshとMaterial
		private Mesh combinedMesh;
		/// <summary>
		/// Material made by the previous Combine. It is destroyed together with its atlas texture
		/// when the next combine replaces it.
		/// </summary>
		private Material combinedMaterial;

		/// <summary>
		/// Work lists filled by AddCombineObject and read by Combine. uvTextureNames and
		/// meshIndexList get one entry per combined sub-mesh, and boneWeights gets one entry per
		/// vertex, in the same order as the combine instances.
		/// </summary>
		private List<CombineInstance> combineInstances = new List<CombineInstance>();
		private List<BoneWeight> boneWeights = new List<BoneWeight>();
		private List<string> uvTextureNames = new List<string>();
		private List<int> meshIndexList = new List<int>();

		private BindCharacterView _bindCharacterView = null;

		/// <summary>
		/// Looks up the first BindCharacterView among the children on demand. While none is found
		/// the field stays null, so the search repeats on every access.
		/// </summary>
		private BindCharacterView bindCharacterView
		{
			get
			{
				if (_bindCharacterView == null)
				{
					_bindCharacterView = GetComponentInChildren<BindCharacterView>();
				}

				return _bindCharacterView;
			}
		}

		private bool isBuilding = false;
		/// <summary>
		/// Decides whether the IsBuilding setter raises the camera mask. Each build sets it before
		/// IsBuilding turns true and leaves it unchanged until IsBuilding turns false, so the start
		/// and end calls pair up.
		/// </summary>
		private bool isEnableTouchInBuilding = true;

		public bool IsBuilding
		{
			get { return isBuilding; }
			// The mask start and end calls happen only when touch is disabled for this build.
			private set
			{
				isBuilding = value;

				if (!isEnableTouchInBuilding)
				{
					if (value) CameraMask.AvatarLoadStart();
					else CameraMask.AvatarLoadEnd();
				}
			}
		}

		public ActorAvatar Actor
		{
			get { return actor; }
		}

		private GameObject shadowObject;

		/// <summary>
		/// True if any of the six geometry parts is flagged for update.
		/// </summary>
		public bool needCombine
		{
			get
			{
				return
					equipArtifacts[ModelType.Body].NeedUpdate ||
					equipArtifacts[ModelType.Leggings].NeedUpdate ||
					equipArtifacts[ModelType.Head].NeedUpdate ||
					equipArtifacts[ModelType.Arm].NeedUpdate ||
					equipArtifacts[ModelType.Foot].NeedUpdate ||
					equipArtifacts[ModelType.Hair].NeedUpdate;
			}
		}

		/// <summary>
		/// BuildCore reads this before it stores the new gender in currentGender, so a gender
		/// change is still visible here.
		/// </summary>
		public bool needSetMotion
		{
			get
			{
				return equipArtifacts[ModelType.Mainweapon].NeedUpdate || currentGender != avatar.gender;
			}
		}

		/// <summary>
		/// Any change to skin, gender, hair or a combined part means the atlas must be rebuilt from
		/// scratch.
		/// </summary>
		public bool needTextureCombine
		{
			get
			{
				if (this.currentSkin != this.avatar.skin_color) return true;
				if (this.currentGender != this.avatar.gender) return true;
				//全部canbinのし直し
				if (this.equipArtifacts[ModelType.Hair].NeedUpdate) return true;
				foreach (var type in CombineTexturePosition)
				{
					// どれか更新されてた時点で焼き直し
					if (equipArtifacts[type].NeedUpdate) return true;
				}

				return false;

			}
		}

		public override void Awake()
		{
			base.Awake();

			// Includes inactive children. If baseModel has no SkinnedMeshRenderer, indexing the
			// empty array throws. The renderer stays hidden until SetAvatarActive(true).
			baseSkinMesh = baseModel.GetComponentsInChildren<SkinnedMeshRenderer>(true)[0];
			baseSkinMesh.enabled = false;
		}

		/// <summary>
		/// Yields once per frame until the current build clears IsBuilding.
		/// </summary>
		public IEnumerator WaitForBuildEnd()
		{
			while (this.IsBuilding)
			{
				yield return 0;
			}
		}

		/// <summary>
		/// Collects the paths of all six handles of every equipped artifact, skipping null handles
		/// and empty paths. Duplicate paths are kept.
		/// </summary>
		public List<string> GetEquipListStrings()
		{
			List<string> ret = new List<string>();
			foreach (EquipArtifact artifact in equipArtifacts.Values)
			{
				var handleList = new AvatarAbstract.ResourcesFileHandle[]
				{
					artifact.Resource,
					artifact.ResourceDefault,
					artifact.ResourceSub,
					artifact.ResourceTextureList,
					artifact.ResourceDefaultTextureList,
					artifact.ResourceSubTextureList
				};
				ret.AddRange(handleList.Where(t => t != null).Select(t => t.GetHandlePath()).Where(path => !string.IsNullOrEmpty(path)));
			}
			return ret;
		}

		/// <summary>
		/// Runs BuildCore on this component and returns the Coroutine, so callers can yield on it.
		/// </summary>
		public virtual Coroutine Build(
			Dictionary<string, App.Model.Artifact.Artifact> artifacts,
			App.Model.Avatar avatar,
			int jobId,
			Action onComplete = null,
			bool forceUpdate = false,
			bool isEnableTouchInBuilding = false)
		{
			return CoroutineWrapper.BeginCoroutine(BuildCore(artifacts, avatar, jobId, onComplete, forceUpdate, isEnableTouchInBuilding), this);
		}

		private IEnumerator BuildCore(
			Dictionary<string, App.Model.Artifact.Artifact> artifacts,
			App.Model.Avatar avatar,
			int jobId,
			Action onComplete = null,
			bool forceUpdate = false,
			bool isEnableTouchInBuilding = false)
		{
			// Exits before IsBuilding is set, so onComplete is never called in this case.
			if (baseModel == null)
			{
				yield break;
			}

			// Makes builds run one at a time: each new build polls every frame until the earlier
			// one finishes.
			while (this.IsBuilding)
			{
				yield return 0;
			}

			this.isEnableTouchInBuilding = isEnableTouchInBuilding;
			this.IsBuilding = true;

			// 目を焼き直すため
			if (this.avatar != null && this.avatar.eye != avatar.eye)
			{
				// Clearing the cached eye textures makes them be rebuilt for the new eye type.
				this.eyeTexture = null;
				this.eyeMask = null;
				this.blinkEyeTexture = null;
				this.blinkEyeMask = null;
			}

			// The eye check above has to run before this line, because it compares the previous
			// stored avatar with the new one.
			this.avatar = avatar.Clone();
			// Unless the artifacts changed or forceUpdate is set, the whole reload is skipped and
			// only the bind view refresh and reveal run.
			bool needUpdate = UpdateArtifacts(artifacts);
			if (forceUpdate || needUpdate)
			{
				// Starts LoadDefaultModel for every ModelType without waiting. The WaitForLoadEnd
				// below is what blocks until the loads finish, and their callbacks set the
				// NeedUpdate flags that UpdateAllMesh reads.
				foreach (ModelType type in Enum.GetValues(typeof(ModelType)))
				{
					CoroutineWrapper.BeginCoroutine(LoadDefaultModel(type, equipArtifacts[type]), this);
				}

				yield return CoroutineWrapper.BeginCoroutine(SyResources.WaitForLoadEnd(), this);

				// The order matters. Meshes are placed first, then SetPriority switches sub-meshes
				// on or off, then Combine takes only the active ones. Running Combine before
				// SetPriority would merge hidden parts.
				UpdateAllMesh();

				SetPriority();

				Combine();

				// Everything stays hidden while colours, eyes, mouth and animator settle, and is
				// shown again after one frame further down.
				SetAvatarActive(false);

				AdjustHandModel();

				SetSkinColor();

				SetEyeColor();

				SetHairColor();

				CoroutineWrapper.BeginCoroutine(SetEye(Emotion), this);

				CoroutineWrapper.BeginCoroutine(SetMouth(Emotion), this);

				// Depends on currentGender, which still holds the previous build's gender at this
				// point.
				if (needSetMotion)
				{
					yield return CoroutineWrapper.BeginCoroutine(ChangeAnimatorController(), this);
				}

				currentGender = this.avatar.gender;
				currentSkin = this.avatar.skin_color;

				// Resetting every flag means the next Build only redoes parts that change again.
				foreach (ModelType type in Enum.GetValues(typeof(ModelType)))
				{
					equipArtifacts[type].NeedUpdate = false;
				}

				baseModel.transform.localScale = Vector3.one;
				baseModel.transform.localPosition = Vector3.zero;

				// ActorAvatarにShadowを付けたいけどSixAvatorから見れないので
				CoroutineWrapper.BeginCoroutine(SyResources.Load(BattleServer.Shared.Util.Util.PathCombine("avatar", "shadow")
					, false
					, delegate(SyResources.Handle handle)
					{
						// The shadow is attached to the first CharacterEffectLocation found. Any
						// earlier shadow is destroyed first, and the new one starts inactive until
						// SetAvatarActive(true).
						CharacterEffectLocation[] cel = transform.GetComponentsInChildren<CharacterEffectLocation>(true);
						if (cel != null && cel.Length > 0)
						{
							if (shadowObject != null)
							{
								GameObject.Destroy(shadowObject);
							}
							
							shadowObject = UnityUtil.AddChild(cel[0].GetLocation(LocationType.shadow), handle.GetObject<GameObject>("shadow_avator"));
							shadowObject.SetActive(false);
						}
					})
					, this);

				// Waiting here ensures the shadow exists before the reveal below turns it on.
				yield return CoroutineWrapper.BeginCoroutine(SyResources.WaitForLoadEnd(), this);
			}

			if (bindCharacterView != null)
			{
				bindCharacterView.UpdateView();
			}

			// One frame passes before the avatar is shown.
			yield return 0;

			// 透明でマスクを切る
			SetAvatarActive(true);


			// IsBuilding is cleared before onComplete runs, so the callback can start another
			// Build without it having to wait.
			this.IsBuilding = false;

			if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Renderers are enabled or disabled, while weapons and the shadow are activated or
		/// deactivated. Null checks let this run before those parts exist.
		/// </summary>
		public void SetAvatarActive(bool active)
		{
			if( combineSkinMesh != null )	combineSkinMesh.enabled = active;
			if (hairMesh != null) hairMesh.enabled = active;
			if (eyeMesh != null) eyeMesh.enabled = active;
			if (mouthMesh != null) mouthMesh.enabled = active;
			if (skinMesh != null) skinMesh.enabled = active;
			if (mainweaponModel != null) mainweaponModel.SetActive(active);
			if( subweaponModel != null ) subweaponModel.SetActive(active);
			if( shadowObject != null ) shadowObject.SetActive(active);
		}

		/// <summary>
		/// An unequipped part uses the default texture list name for its position and gender. An
		/// equipped part uses the gender-keyed entry of its master texture table. Combine uses the
		/// result as the atlas key, so textures.Add throws if two parts return the same name.
		/// </summary>
		protected string GetTextureListName(ModelType type)
		{
			if (equipArtifacts[type].Model == null)
			{
				var position = ((Position) type).ToString();
				return Artifact.GetDefaultTextureListFileName(position, avatar.gender);
			}
			else
			{
				return equipArtifacts[type].Model.Master.texture[avatar.gender.ToString()];
			}
		}

		/// <summary>
		/// 染色とコンバインを行う.
		/// </summary>
		protected void Combine()
		{
			Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

			foreach (var type in CombineTexturePosition)
			{
				if (Array.Exists(StainTexturePosition, a => a == type))
				{
					// 染めるタイプ
					if (equipArtifacts[type].MeshInstance == null) continue;

					var textureName = GetTextureListName(type);
					AddCombineObject(type, textureName);

					AvatarStainTextureComponent component = CreateAvatarStainTextureComponent(type, equipArtifacts, avatar);
					Texture2D stainTexture = AvatarAtlasMaker.Stain(component);
					textures.Add(textureName, stainTexture);
				}
				else
				{
					// コピーするタイプ
					string textureName;
					// The copy is keyed by the instanced texture's own name.
					Texture2D originTexture = equipArtifacts[type].MeshInstance.GetComponentInChildren<Renderer>().material.mainTexture as Texture2D;
					Texture2D textureInstance = GameObject.Instantiate(originTexture) as Texture2D;
					textureName = textureInstance.name;
					AddCombineObject(type, textureName);
					textures.Add(textureName, textureInstance);
				}
			}

			// The base renderer itself becomes the combined renderer, so its sharedMesh is
			// replaced below.
			combineSkinMesh = baseSkinMesh;

			Mesh mesh = new Mesh();
			// Merges every instance into one submesh without applying transforms. Vertices follow
			// the order of combineInstances, which is the same order as boneWeights and
			// meshIndexList.
			mesh.CombineMeshes(combineInstances.ToArray(), true, false);
			// Bind poses come from the base mesh because AddCombineObject remapped every bone
			// index onto the base skeleton.
			mesh.bindposes = combineSkinMesh.sharedMesh.bindposes;
			mesh.bounds = combineSkinMesh.sharedMesh.bounds;
			mesh.boneWeights = boneWeights.ToArray();
			mesh.RecalculateBounds();
			combineSkinMesh.sharedMesh = mesh;
			// Only a mesh made by an earlier Combine is destroyed. The first build leaves the base
			// model's original mesh alone.
			if (combinedMesh != null)
			{
				Destroy(combinedMesh);
			}
			combinedMesh = mesh;
			combineSkinMesh.gameObject.name = COMBINE_OBJECT_NAME;
			combineSkinMesh.updateWhenOffscreen = true;

			ApplyCombinedSkin(combineSkinMesh, meshIndexList, textures, uvTextureNames.ToArray());
			// combinedMaterial still holds the previous material here, because it is reassigned
			// just below. So this cleanup must stay between ApplyCombinedSkin and that assignment.
			if (combinedMaterial != null)
			{
				Texture previousAtlas = combinedMaterial.GetTexture(MAIN_TEXTURE_NAME);
				if (previousAtlas != null)
				{
					Destroy(previousAtlas);
				}
				Destroy(combinedMaterial);
			}
			combinedMaterial = combineSkinMesh.sharedMaterial;

			// The per-part textures are destroyed once the atlas has been built from them.
			foreach (var texture in textures.Values)
			{
				DestroyImmediate(texture);
			}

			ClearCombineWork();
		}

		/// <summary>
		/// Packs the textures into a 512 by 512 atlas, makes a new material with SHADER_NAME, and
		/// remaps the combined mesh's UVs into each part's atlas rectangle.
		/// </summary>
		private static void ApplyCombinedSkin(SkinnedMeshRenderer combineSkinMeshRenderer, List<int> meshIndexList, Dictionary<string, Texture2D> textures,
			string[] uvNames)
		{
			AvatarAtlas atlas = AvatarAtlasMaker.Combine(textures, (int) AtlasSize.x, (int) AtlasSize.y);
			Material combinedMaterial = new Material(Shader.Find(SHADER_NAME));
			combinedMaterial.SetTexture(MAIN_TEXTURE_NAME, atlas.texture);

			combineSkinMeshRenderer.sharedMesh.uv = GetAtlasUv(atlas,
				combineSkinMeshRenderer.sharedMesh.uv,
				meshIndexList.ToArray(),
				uvNames);

			combineSkinMeshRenderer.sharedMaterial = combinedMaterial;
		}

		/// <summary>
		/// Appends one entry to the work lists for each active sub-mesh of the part. The part
		/// object is switched off again at the end, so only the combined copy of its geometry is
		/// drawn.
		/// </summary>
		private void AddCombineObject(ModelType type, string textureName)
		{
			GameObject equipMesh = equipArtifacts[type].MeshInstance;
			if (equipMesh == null) return;

			equipMesh.SetActive(true);

			// 一部鎧は分離していたりするので全部ひろう
			SkinnedMeshRenderer[] mesh = equipMesh.GetComponentsInChildren<SkinnedMeshRenderer>(true);

			// 非表示設定でもめんどいので.
			if (mesh.Length == 0) return;
			if (mesh[0].sharedMesh == null) return;

			// 見えるもののみ取得する.
			foreach (var m in mesh)
			{
				// Sub-meshes that SetPriority deactivated are left out.
				if (!m.gameObject.activeSelf) continue;

				Transform[] ts = m.bones;
				List<int> boneIndexList = new List<int>();

				// Each part bone is found by name in the base skeleton, and bones with no match
				// map to index 0. For example, part bones [hip, spine] against base bones [root,
				// hip, spine] give [1, 2].
				foreach (Transform bone in ts)
				{
					int idx = 0;
					for (; idx < baseSkinMesh.bones.Length; idx++)
					{
						if (bone.name == baseSkinMesh.bones[idx].name)
						{
							boneIndexList.Add(idx);
							break;
						}
					}
					if (idx == baseSkinMesh.bones.Length) boneIndexList.Add(0);
				}

				BoneWeight[] weights = m.sharedMesh.boneWeights;
				int[] boneIndexs = boneIndexList.ToArray();

				// Every vertex weight is rewritten through that table, in vertex order, so its
				// place in boneWeights lines up with its combined vertex.
				foreach (BoneWeight bw in weights)
				{
					BoneWeight bw2 = bw;
					bw2.boneIndex0 = boneIndexs[bw.boneIndex0];
					bw2.boneIndex1 = boneIndexs[bw.boneIndex1];
					bw2.boneIndex2 = boneIndexs[bw.boneIndex2];
					bw2.boneIndex3 = boneIndexs[bw.boneIndex3];

					boneWeights.Add(bw2);
				}

				// One texture name and one vertex count per sub-mesh let GetAtlasUv pick the atlas
				// rectangle for each range of vertices.
				uvTextureNames.Add(textureName);

				CombineInstance combineInstance = new CombineInstance();
				combineInstance.mesh = m.sharedMesh;
				meshIndexList.Add(combineInstance.mesh.vertexCount);
				combineInstances.Add(combineInstance);
			}

			equipMesh.SetActive(false);
		}

		private void ClearCombineWork()
		{
			combineInstances.Clear();
			boneWeights.Clear();
			uvTextureNames.Clear();
			meshIndexList.Clear();
		}

		/// <summary>
		/// An equipped part takes its texture path, dye colours and texture list from its model. An
		/// unequipped part other than Head takes the default path and texture list. An unequipped
		/// Head keeps a null path and a null list. Up to three hex dye colours are read and missing
		/// ones become Color.clear, so two colours leave the third clear.
		/// </summary>
		private static AvatarStainTextureComponent CreateAvatarStainTextureComponent(ModelType type,
			Dictionary<ModelType, EquipArtifact> equipArtifacts, App.Model.Avatar avatar)
		{
			string texturePath = null;
			string[] textureColor = new string[0];
			ArtifactTextureListObject artifactTextureListObject = null;

			int gender = avatar.gender;

			if (equipArtifacts[type].Model != null)
			{
				texturePath = equipArtifacts[type].Model.Master.texture[gender.ToString()];
				textureColor = equipArtifacts[type].Model.color.ToArray();
				artifactTextureListObject = AvatarAbstract.InstantiateArtifactTextureList(equipArtifacts, type);
			}
			else
			{
				if (type != ModelType.Head)
				{
					var position = ((Position) type).ToString();
					texturePath = Artifact.DefaultModel[position][gender];
					artifactTextureListObject = AvatarAbstract.InstantiateArtifactTextureList(equipArtifacts, type);
				}
			}

			string skinColor = avatar.GetSkinColorMaster().color;
			Color[] colors = Array.ConvertAll(textureColor, hexColor => UnityUtil.ConvertToColor(hexColor));

			Color dyeColor1 = colors.Length > 0 ? colors[0] : Color.clear;
			Color dyeColor2 = colors.Length > 1 ? colors[1] : Color.clear;
			Color dyeColor3 = colors.Length > 2 ? colors[2] : Color.clear;
			Color skinColor2 = UnityUtil.ConvertToColor(skinColor);

			AvatarStainTextureComponent component = new AvatarStainTextureComponent(artifactTextureListObject,
				texturePath, dyeColor1, dyeColor2, dyeColor3, skinColor2);
			return component;
		}

		/// <summary>
		/// GetMeshes first re-activates every sub-mesh, so visibility hidden by an earlier build is
		/// reset before the priorities are applied again.
		/// </summary>
		protected void SetPriority()
		{
			// メッシュオブジェクト取得
			Dictionary<GameObject, SkinnedMeshRenderer[]> meshes = GetMeshes();

			// 上半身のプライオリティ
			SetUpperBodyPriority(meshes);

			// 下半身のプライオリティ
			SetLowerBodyPriority(meshes);
		}

		private void SetUpperBodyPriority(Dictionary<GameObject, SkinnedMeshRenderer[]> meshes)
		{
			if (bodyModel != null && armModel != null)
			{
				if (equipArtifacts[App.View.Common.AvatarAbstract.ModelType.Body].Model == null ||
				    equipArtifacts[App.View.Common.AvatarAbstract.ModelType.Arm].Model == null)
				{
					return;
				}

				var bodyPriority = equipArtifacts[App.View.Common.AvatarAbstract.ModelType.Body].Model.Master.GetPriority(avatar.gender);
				var armPriority = equipArtifacts[App.View.Common.AvatarAbstract.ModelType.Arm].Model.Master.GetPriority(avatar.gender);
				if (bodyPriority == null || armPriority == null)
				{
					return;
				}

				// Checks the four sub-meshes a3 to a6. Only names present in both priority tables
				// are compared, and int.Parse throws on a non-numeric entry.
				for (int i = 3; i <= 6; ++i)
				{
					var meshName = "a" + i;
					if (bodyPriority.ContainsKey(meshName) && armPriority.ContainsKey(meshName))
					{
						SetPartsPriority(meshes[this.bodyModel], int.Parse(bodyPriority[meshName]), meshes[this.armModel], int.Parse(armPriority[meshName]), meshName);
					}
				}
			}
		}

		private void SetLowerBodyPriority(Dictionary<GameObject, SkinnedMeshRenderer[]> meshes)
		{
			if (footModel != null && legginsModel != null)
			{
				if (equipArtifacts[App.View.Common.AvatarAbstract.ModelType.Foot].Model == null ||
				    equipArtifacts[App.View.Common.AvatarAbstract.ModelType.Leggings].Model == null)
				{
					return;
				}

				var footPriority = equipArtifacts[App.View.Common.AvatarAbstract.ModelType.Foot].Model.Master.GetPriority(avatar.gender);
				var legginsPriority = equipArtifacts[App.View.Common.AvatarAbstract.ModelType.Leggings].Model.Master.GetPriority(avatar.gender);
				if (footPriority == null || legginsPriority == null)
				{
					return;
				}

				// Same as the upper body, for sub-meshes f3 to f6 of the foot and leggings.
				for (int i = 3; i <= 6; ++i)
				{
					var meshName = "f" + i;
					if (footPriority.ContainsKey(meshName) && legginsPriority.ContainsKey(meshName))
					{
						SetPartsPriority (meshes [this.footModel], int.Parse (footPriority [meshName]), meshes [this.legginsModel], int.Parse (legginsPriority [meshName]), meshName);
					}
				}
			}
		}

		/// <summary>
		/// 装備品のプライオリティを設定する.
		/// 数値が大きいほうが優先度が高い.
		/// </summary>
		/// <param name="meshes1">操作するMesh配列</param>
		/// <param name="priority1">操作するmesh1のプライオリティ</param>
		/// <param name="meshes2">操作するMesh配列</param>
		/// <param name="priority2">操作するmesh2のプライオリティ</param>
		/// <param name="meshName">操作するMesh名</param>
		private void SetPartsPriority(SkinnedMeshRenderer[] meshes1, int priority1, SkinnedMeshRenderer[] meshes2, int priority2, string meshName)
		{
			// For example, body 2 against arm 1 shows the body's sub-mesh and hides the arm's, 1
			// against 2 does the reverse, and a tie shows both.
			if (priority1 > priority2)
			{
				SetMeshVisible(meshes1, meshName, true);
				SetMeshVisible(meshes2, meshName, false);
			}
			else if (priority1 < priority2)
			{
				SetMeshVisible(meshes1, meshName, false);
				SetMeshVisible(meshes2, meshName, true);
			}
			else
			{
				SetMeshVisible(meshes1, meshName, true);
				SetMeshVisible(meshes2, meshName, true);
			}
		}

		// メッシュの表示を切り替え
		private void SetMeshVisible(SkinnedMeshRenderer[] meshes, string meshName, bool visible)
		{
			// Takes the first renderer with exactly that name. If none matches, nothing changes.
			var mesh = Array.Find(meshes, a => a.name == meshName);
			if (mesh != null)
			{
				mesh.gameObject.SetActive(visible);
			}
		}

		// メッシュオブジェクトを取得
		private Dictionary<GameObject, SkinnedMeshRenderer[]> GetMeshes()
		{
			// プライオリティ設定必要なオブジェクト
			List<GameObject> modelObjList = new List<GameObject>();
			if (bodyModel != null)
			{
				modelObjList.Add(bodyModel);
			}

			if (armModel != null)
			{
				modelObjList.Add(armModel);
			}

			if (legginsModel != null)
			{
				modelObjList.Add(legginsModel);
			}

			if (footModel != null)
			{
				modelObjList.Add(footModel);
			}

			// Keyed by model object. The priority methods read meshes[bodyModel] and similar
			// entries only after the same null checks that decide what is added here.
			Dictionary<GameObject, SkinnedMeshRenderer[]> returnList = new Dictionary<GameObject, SkinnedMeshRenderer[]>();

			foreach (var modelObj in modelObjList)
			{
				// SkinnedMeshRenderer取得
				var meshes = modelObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				foreach (var mesh in meshes)
				{
					mesh.gameObject.SetActive(true);
				}

				returnList.Add(modelObj, meshes);
			}

			return returnList;
		}

		/// <summary>
		/// A part whose flag is clear keeps its current instance. Otherwise a new instance is
		/// placed under baseModel, the old one is destroyed, and the result is stored. This holds
		/// even when no model is made (no hair, or an invalid head resource), leaving the part
		/// null.
		/// </summary>
		protected GameObject UpdateMesh(ModelType type)
		{
			GameObject model = null;
			ResourcesFileHandle handle = null;
			int gender;

			if (!equipArtifacts[type].NeedUpdate)
			{
				return equipArtifacts[type].MeshInstance;
			}

			switch (type)
			{
			case ModelType.Face:
				model = UnityUtil.AddChild(baseModel, equipArtifacts[type].ResourceDefault.Get<GameObject>());
				SetFaceMesh(model);
				break;
			case ModelType.Hair:
				var hairEnum = GetHair();
				if (hairEnum == App.Model.Master.Artifact.Hair.none)
				{
					break;
				}
				model = UnityUtil.AddChild(baseModel, equipArtifacts[type].ResourceDefault.Get<GameObject>());
				if (model == null) break;

				// Hair keeps its own renderer. Its weights are remapped like in AddCombineObject,
				// and its bones are replaced by the base bones so it follows the base skeleton.
				var meshTemp = model.GetComponentsInChildren<SkinnedMeshRenderer>(true)[0];
				meshTemp.updateWhenOffscreen = true;
				hairMesh = meshTemp;
				Transform[] ts = meshTemp.bones;
				List<int> boneIndexList = new List<int>();

				foreach (Transform bone in ts)
				{
					int idx = 0;
					for (; idx < baseSkinMesh.bones.Length; idx++)
					{
						if (meshTemp.rootBone.name == baseSkinMesh.bones[idx].name)
							meshTemp.rootBone = baseSkinMesh.bones[idx];

						if (bone.name == baseSkinMesh.bones[idx].name)
						{
							boneIndexList.Add(idx);
							break;
						}
					}
					if (idx == baseSkinMesh.bones.Length)
					{
						boneIndexList.Add(0);
						DebugWrap.Log("bone_err : " + bone.name);
					}

				}

				BoneWeight[] weights = meshTemp.sharedMesh.boneWeights;
				List<BoneWeight> tmp = new List<BoneWeight>();
				int[] boneIndexs = boneIndexList.ToArray();

				foreach (BoneWeight bw in weights)
				{
					BoneWeight bw2 = bw;
					bw2.boneIndex0 = boneIndexs[bw.boneIndex0];
					bw2.boneIndex1 = boneIndexs[bw.boneIndex1];
					bw2.boneIndex2 = boneIndexs[bw.boneIndex2];
					bw2.boneIndex3 = boneIndexs[bw.boneIndex3];

					tmp.Add(bw2);
				}
				// The geometry is copied into a new Mesh, so the remapped weights are not written
				// into the loaded shared mesh.
				Mesh mesh = new Mesh();
				mesh.vertices = meshTemp.sharedMesh.vertices;
				mesh.triangles = meshTemp.sharedMesh.triangles;
				mesh.uv = meshTemp.sharedMesh.uv;
				mesh.normals = meshTemp.sharedMesh.normals;
				mesh.bindposes = meshTemp.sharedMesh.bindposes;
				mesh.bounds = meshTemp.sharedMesh.bounds;
				mesh.boneWeights = tmp.ToArray();
				mesh.RecalculateBounds();
				meshTemp.sharedMesh = mesh;

				meshTemp.bones = baseSkinMesh.bones;

				break;
			case ModelType.Head:
				// Head has no default mesh; it only appears when an equipped resource is valid.
				if (equipArtifacts[type].Resource.IsValid())
				{
					gender = avatar.gender;
					string  fileName = equipArtifacts[type].Model.Master.GetModelFileName(gender, type.ToString().ToLower());
					model = UnityUtil.AddChild(baseModel, GetObjectModelFromHandle(equipArtifacts[type].Resource, fileName));
				}
				break;
			case ModelType.Body:
			case ModelType.Leggings:
			case ModelType.Arm:
			case ModelType.Foot:
				// Falls back to the default resource. The file name is chosen by the same validity
				// test, so the name and the handle always agree.
				handle = equipArtifacts[type].Resource.IsValid() ? equipArtifacts[type].Resource : equipArtifacts[type].ResourceDefault;
			    if (handle != null && handle.Get() != null)
			    {
			        gender = avatar.gender;
			        string fileName = equipArtifacts[type].Resource.IsValid()
			            ? equipArtifacts[type].Model.Master.GetModelFileName(gender, type.ToString().ToLower())
			            : Artifact.GetDefaultModelFileName(type.ToString().ToLower(), gender);
			        model = UnityUtil.AddChild(baseModel, GetObjectModelFromHandle(handle, fileName));
			    }
				break;
			}

			if (equipArtifacts[type].MeshInstance != null)
			{
				UnityEngine.Object.Destroy(equipArtifacts[type].MeshInstance);
			}

			equipArtifacts[type].MeshInstance = model;

			return model;
		}

		/// <summary>
		/// Refreshes the part fields from UpdateMesh. Only face and hair get their shaders
		/// reloaded, since they keep separate renderers.
		/// </summary>
		protected override void UpdateAllMesh()
		{
			base.UpdateAllMesh();
			this.faceModel = UpdateMesh(ModelType.Face);
			this.hairModel = UpdateMesh(ModelType.Hair);
			this.headModel = UpdateMesh(ModelType.Head);
			this.bodyModel = UpdateMesh(ModelType.Body);
			this.legginsModel = UpdateMesh(ModelType.Leggings);
			this.armModel = UpdateMesh(ModelType.Arm);
			this.footModel = UpdateMesh(ModelType.Foot);
			UnityUtil.ReloadShadersInEditor(faceModel);
			UnityUtil.ReloadShadersInEditor(hairModel);
		}

		/// <summary>
		/// Resolves the default resource for each part and flags NeedUpdate when the handle
		/// changes. Types without a case here, such as Head, are left unchanged.
		/// </summary>
		protected IEnumerator LoadDefaultModel(ModelType type, EquipArtifact artifact)
		{
			if (avatar == null)
			{
				DebugWrap.LogError("avatar is null at LoadDefaultModel");
				yield break;
			}

			switch (type)
			{
			case ModelType.Face:
				var facePath = AvatarParts.GetFacePath (avatar.gender);
			    var faceFileName = AvatarParts.GetFaceFileName(avatar.gender);
				yield return
					CoroutineWrapper.BeginCoroutine(
						UpdateResource(artifact.ResourceDefault, facePath, faceFileName, typeof (GameObject),
							(h, b) =>
							{
								if (b)
								{
									artifact.NeedUpdate = true;
								}
								artifact.ResourceDefault = h;
							}
                        ), this);
				break;

			// When the equipped head hides the hair, the default is cleared and flagged, so
			// UpdateMesh destroys the old hair.
			case ModelType.Hair:
				var hair = GetHair();
				if (hair != Hair.none)
				{
					var hairPath = avatar.GetHairMaster().GetModelPath(hair);
					var hairFileName = avatar.GetHairMaster().GetModelFileName(hair);
					yield return CoroutineWrapper.BeginCoroutine(UpdateResource(artifact.ResourceDefault, hairPath, hairFileName,
						typeof (GameObject), (h, b) =>
						{
							if (b)
							{
								artifact.NeedUpdate = true;
							}
							artifact.ResourceDefault = h;
						}
					), this);
				}
				else if (artifact.ResourceDefault != null)
				{
					artifact.ResourceDefault = null;
					artifact.NeedUpdate = true;
				}
				break;

			case ModelType.Body:
			case ModelType.Leggings:
			case ModelType.Arm:
			case ModelType.Foot:
				var path = Artifact.GetDefaultScriptableObjectPath(((Position)type).ToString(), avatar.gender);
				var fileName = Artifact.GetDefaultScriptableObjectName(((Position)type).ToString(), avatar.gender);
				yield return
					CoroutineWrapper.BeginCoroutine(
						UpdateResource(artifact.ResourceDefault, path, fileName, typeof (ArtifactIntegrateObject),
							(h, changed) =>
							{
								if (changed)
								{
									artifact.NeedUpdate = true;
								}
								artifact.ResourceDefault = h;
								// The same handle serves as both the default model and the default
								// texture list.
								artifact.ResourceDefaultTextureList = h;
							}
                        ), this);
				break;
			}
		}

		/// <summary>
		/// Handles are compared by file name, not path. A match reuses the old handle and reports
		/// no change. Otherwise new_path is loaded, wrapped with the file name, and reported as
		/// changed.
		/// </summary>
		private IEnumerator UpdateResource(ResourcesFileHandle old_res, string new_path, string fileName, Type type,
			Action<ResourcesFileHandle, bool> callback)
		{
			if (old_res != null && old_res.Name == fileName)
			{
				callback(old_res, false);
			}
			else
			{
				yield return CoroutineWrapper.BeginCoroutine(
					SyResources.Load(
						new_path
                        , false
						, handle => { callback(new ResourcesFileHandle(fileName, handle), true); }), this);
			}
		}

		/// <summary>
		/// Destroys every part object and clears the fields, so later null checks treat the parts
		/// as absent.
		/// </summary>
		protected override void ClearModel()
		{
			base.ClearModel();
			Destroy(faceModel);
			Destroy(hairModel);
			Destroy(headModel);
			Destroy(armModel);
			Destroy(bodyModel);
			Destroy(legginsModel);
			Destroy(footModel);
			faceModel = null;
			hairModel = null;
			headModel = null;
			armModel = null;
			bodyModel = null;
			legginsModel = null;
			footModel = null;
		}


		private GameObject neckNode = null;
		private GameObject headNode = null;

		/// <summary>
		/// Runs after animation each frame. The actor's neck is scaled first, then its neck and
		/// head world transforms are copied onto the face model's bones of the same names, found
		/// once and cached, so the separately placed face follows the animated body.
		/// </summary>
		private void LateUpdate()
		{
			if(actor != null && faceModel != null)
			{
				actor.neckNode.localScale = new Vector3(HeadScale, HeadScale, HeadScale);

				if(neckNode == null)
					neckNode = UnityUtil.FindRecursively(faceModel, "neck");

				if(headNode == null)
					headNode = UnityUtil.FindRecursively(faceModel, "head");

				if(neckNode != null)
				{
					neckNode.transform.position = actor.neckNode.position;
					neckNode.transform.rotation = actor.neckNode.rotation;
					neckNode.transform.localScale = actor.neckNode.localScale;
				}

				if(headNode != null)
				{
					headNode.transform.position = actor.headNode.position;
					headNode.transform.rotation = actor.headNode.rotation;
					headNode.transform.localScale = actor.headNode.localScale;
				}
			}
		}

		/// <summary>
		/// Defaults to normal. An equipped head whose master hair table has an entry for the
		/// avatar's gender overrides it.
		/// </summary>
		private Hair GetHair()
		{
			Hair hairEnum = Hair.normal;

			if (equipArtifacts[ModelType.Head].Model != null &&
			    equipArtifacts[ModelType.Head].Model.Master.hair != null &&
			    equipArtifacts[ModelType.Head].Model.Master.hair.ContainsKey(avatar.gender.ToString()))
				hairEnum = equipArtifacts[ModelType.Head].Model.Master.hair[avatar.gender.ToString()];

			return hairEnum;
		}

		/// <summary>
		/// Walks the vertices with a running total of the per-mesh vertex counts. With counts [100,
		/// 50] and names [A, B], vertices 0 to 99 use rectangle A and 100 to 149 use B. Each UV is
		/// scaled into its rectangle, so u 0.5 in a rectangle from 0.25 to 0.5 becomes 0.375.
		/// </summary>
		private static Vector2[] GetAtlasUv(AvatarAtlas atlas, Vector2[] originalUvs, int[] meshIndexes, string[] uvNames)
		{
			Vector2[] result = new Vector2[originalUvs.Length];

			int combinedMeshIndex = 0;
			int meshIndexAccum = 0;
			string textureName = uvNames[0];
			for (int i = 0; i < result.Length; i++)
			{
				if (i >= meshIndexes[combinedMeshIndex] + meshIndexAccum)
				{
					meshIndexAccum += meshIndexes[combinedMeshIndex];
					combinedMeshIndex++;
					textureName = uvNames[combinedMeshIndex];
				}

				Rect targetRect = atlas.rects[textureName];
				result[i].x = Mathf.Lerp(targetRect.xMin, targetRect.xMax, originalUvs[i].x);
				result[i].y = Mathf.Lerp(targetRect.yMin, targetRect.yMax, originalUvs[i].y);
			}

			return result;
		}

		/// <summary>
		/// Loads the named effect from "Effect", places an instance under gameObject with a reset
		/// local transform, and gives it the parent's layer so the same cameras draw it.
		/// </summary>
		private static void LoadEffect(GameObject gameObject, string effectName)
		{
			CoroutineWrapper.BeginCoroutine(SyResources.Load(
				"Effect", effectName, false,
				delegate(SyResources.Handle handle)
				{
					GameObject effectObject =
						GameObject.Instantiate(handle.GetObject<GameObject>(string.Empty)) as GameObject;
					effectObject.transform.parent = gameObject.transform;
					effectObject.transform.localPosition = Vector3.zero;
					effectObject.transform.localScale = Vector3.one;
					effectObject.transform.localEulerAngles = Vector3.zero;

					effectObject.transform.ChangeLayersRecursively(gameObject.layer);
				}
				));
		}

		/// <summary>
		/// Plays the job change effect on the given object together with its system sound.
		/// </summary>
		public static void RunJobChangeAnim(GameObject gameObject)
		{
			LoadEffect(gameObject, JOBCHANGE_EFFECT_NAME);
			SyAudio.PlaySystemSE("sys_job_change");
		}

		/// <summary>
		/// ロビー以外でアバター(メインのUI役)がロードされた時に呼ばれる
		/// </summary>
		public void RunAvatarLoadingAnim()
		{
			// ログインボーナスに関わらずのみんな嫌い項目
			if (PreviewLabs.PlayerPrefs.GetBool("IsLobbyAvatarAnimCut")) return;

			// Skipped entirely when the IsLobbyAvatarAnimCut preference is set.
			LoadEffect(this.gameObject, LOADING_EFFECT_NAME);
			SyAudio.PlaySystemSE("sys_command");
		}
	}
}
