/*
 * Dresses a Unity avatar: it loads weapon models and textures for each equipment slot, animates
 * the face, and picks an animator controller from the equipped weapon. Per-slot state lives in
 * equipArtifacts, keyed by ModelType, and Awake must fill it before anything indexes it.
 * UpdateArtifacts compares incoming artifacts with what is shown and starts loads through
 * ArtifactResources. The load callbacks later store handles back into that dictionary.
 * UpdateAllMesh then builds the weapon instances from those handles, and AdjustHandModel moves
 * them onto the actor's hand nodes. Eye and mouth textures follow the current Emotion, and the
 * AutoBlink and AutoTalk coroutines change them briefly while the component is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Logic;
using App.Model.Master;
using static App.Model.Master.AvatarParts;
using static App.Model.Master.AvatarColor;
using App.View.Actor;
using App.Util;


namespace App.View.Common
{
    public abstract class AvatarAbstract : MonoBehaviour
    {
        /// <summary>
        /// Pairs a SyResources handle with the asset name to read from it. An instance whose handle
        /// is null counts as empty, and each accessor checks for that before touching the handle.
        /// </summary>
        public class ResourcesFileHandle
        {
            private string _name;
            private Sy.Util.SyResources.Handle _handle;

            public ResourcesFileHandle()
            {
            }

            public ResourcesFileHandle(string fname, Sy.Util.SyResources.Handle h)
            {
                this.Set(fname, h);
            }

            public void Set(string fname, Sy.Util.SyResources.Handle h)
            {
                _name = fname;
                _handle = h;
            }

            /// <summary>
            /// Only the handle is checked, so a handle set with an empty name still reports valid.
            /// </summary>
            public bool IsValid()
            {
                return (_handle != null);
            }

            /// <summary>
            /// Disposes the underlying handle and resets the name, logging a warning in both
            /// branches; afterwards IsValid is false. UpdateEquipArtifactResource stores one
            /// instance in two fields, so clearing through one field also empties the other.
            /// </summary>
            public void Clear()
            {
                if (_handle != null)
                {
                    DebugWrap.LogWarning("artifact : " + _name + " delete!! path=:" + _handle.path + "entity!!");
                    _handle.Dispose();
                    _handle = null;
                }
                else
                {
                    DebugWrap.LogWarning("artifact : " + _name + " delete!!");
                }

                _name = string.Empty;
            }

            /// <summary>
            /// Fetches the object named _name from the handle. On an empty handle it logs an error
            /// and returns null. GetObjectModelFromHandle casts the result to
            /// ArtifactIntegrateObject.
            /// </summary>
            public UnityEngine.Object Get()
            {
                if (_handle == null)
                {
                    DebugWrap.LogError("null handle access");
                    return null;
                }

                return _handle.GetObject(_name, true);
            }

            public T Get<T>() where T : UnityEngine.Object
            {
                if (_handle == null)
                {
                    DebugWrap.LogError("null handle access");
                    return null;
                }

                return _handle.GetObject<T>(_name, true);
            }

            /// <summary>
            /// Returns an empty string instead of null for an empty handle, so callers can log or
            /// compare without a null check.
            /// </summary>
            public string GetHandlePath()
            {
                if (_handle != null)
                {
                    return _handle.path;
                }

                return string.Empty;
            }

            public string Name
            {
                get { return _name; }
            }
        }

        /// <summary>
        /// State for one equipment slot. Model is the artifact currently shown, and MeshInstance is
        /// the child built from it. NeedUpdate tells UpdateWeaponMesh to rebuild. The Resource pair
        /// holds the loaded integrate object. The Sub pair is written only on the Mainweapon entry,
        /// for a knuckle's second hand. The Default pair is read when no other handle is chosen.
        /// </summary>
        public class EquipArtifact
        {
            public App.Model.Artifact.Artifact Model = null;
            public GameObject MeshInstance = null;
            /// <summary>
            /// Starts true, so the first UpdateWeaponMesh call after Awake builds the slot instead
            /// of returning a null MeshInstance.
            /// </summary>
            public bool NeedUpdate = true;
            public ResourcesFileHandle Resource = new ResourcesFileHandle();
            public ResourcesFileHandle ResourceTextureList = new ResourcesFileHandle();

            public ResourcesFileHandle ResourceSub = new ResourcesFileHandle();
            public ResourcesFileHandle ResourceSubTextureList = new ResourcesFileHandle();

            public ResourcesFileHandle ResourceDefault = new ResourcesFileHandle();
            public ResourcesFileHandle ResourceDefaultTextureList = new ResourcesFileHandle();
        }

        /// <summary>
        /// Shared by all avatars and filled on the first ApplyTexture call. If Shader.Find returns
        /// null, the field stays null and the lookup runs again on the next call.
        /// </summary>
        private static Shader baseShaderCache = null;

        /// <summary>
        /// Read by AutoBlink on every loop pass, so a change takes effect at the next check without
        /// restarting the coroutine.
        /// </summary>
        public void setAutoBlink(bool flag)
        {
            autoBlink = flag;
        }

        [SerializeField]
        private bool autoBlink = true;

        /// <summary>
        /// AutoTalk notices the changed flag on its next pass and recomputes whether the mouth
        /// should move.
        /// </summary>
        public void setAutoTalk(bool flag)
        {
            autoTalk = flag;
        }

        [SerializeField]
        private bool autoTalk = false;

        protected const string EYE_MESH_NAME = "eye";
        protected const string MOUTH_MESH_NAME = "mouth";
        protected const string HAIR_MESH_NAME = "hair";
        protected const string SKIN_MESH_NAME = "skin";

        protected const string EYE_COLOR_PROPERTY = "_ColorEye";
        protected const string SKIN_COLOR_PROPERTY = "_ColorSkin";
        protected const string HAIR_COLOR_PROPERTY = "_Hair_Color";

        protected const string EYE_TEXTURE_NAME = "_EyeTexture";
        protected const string EYEMASK_TEXTURE_NAME = "_EyeMask";
        protected const string MOUTH_TEXTURE_NAME = "_MouthTexture";
        protected const string MAIN_TEXTURE_NAME = "_Color_Texture";
        /// <summary>
        /// Used by ApplyTexture to find the shader for each new weapon material.
        /// </summary>
        protected static string SHADER_NAME = "Shader Forge/12ordins_BaseShader";

        // 喋るパターン
        protected static List<Emotion> talkEmotions = new List<Emotion> { Emotion.normal, Emotion.smile, Emotion.angry, Emotion.serious, Emotion.suspicion, Emotion.scornful, Emotion.sad, Emotion.wink };

        /// <summary>
        /// UpdateArtifacts casts these numbers to Artifact.Position and uses that member's name as
        /// the dictionary key, so each value must match the Position with the same number. Awake
        /// creates an entry for every member, Hair included, although UpdateArtifacts skips Hair.
        /// </summary>
        public enum ModelType
        {
            Head = 3,
            Body = 4,
            Leggings = 5,
            Arm = 6,
            Foot = 7,
            Mainweapon = 1,
            Subweapon = 2,
            Face = 8,
            Hair = 9
        }

        /// <summary>
        /// When left unset in the inspector, Awake searches the children for one. It supplies the
        /// Animator, BuildMotion and the hand nodes used by GetAttachNode.
        /// </summary>
        [SerializeField]
        protected App.View.Actor.ActorAvatar actor = null;

        public App.Model.Avatar avatar { get; protected set; }
        protected Renderer eyeMesh = null;
        protected Renderer mouthMesh = null;
        protected Renderer skinMesh = null;
        protected Renderer hairMesh = null;
        /// <summary>
        /// Compared with avatar.gender in UpdateArtifacts; any difference forces every present slot
        /// to reload its model.
        /// </summary>
        protected int currentGender = 0;

        /// <summary>
        /// Every ModelType key must exist before UpdateArtifacts and the mesh helpers run, because
        /// they index with [] and a missing key throws.
        /// </summary>
        protected Dictionary<ModelType, EquipArtifact> equipArtifacts = new Dictionary<ModelType, EquipArtifact>();

        /// <summary>
        /// Both are taken from the base prefabs in Awake. ChangeAnimatorController uses
        /// battleAvatar while weapons are shown and scenarioAvatar otherwise.
        /// </summary>
        private UnityEngine.Avatar battleAvatar;
        private UnityEngine.Avatar scenarioAvatar;

        /// <summary>
        /// These caches belong to the current emotion, and SetEmotion nulls all four. The blink
        /// pair is kept apart so that AutoBlink's back-and-forth switching reuses both textures
        /// instead of reloading on each blink.
        /// </summary>
        protected Texture eyeTexture = null;
        protected Texture eyeMask = null;
        protected Texture blinkEyeTexture = null;
        protected Texture blinkEyeMask = null;

        /// <summary>
        /// Never holds blink or talk, because SetEmotion rejects them. Those two are only drawn for
        /// a moment by the auto coroutines.
        /// </summary>
        private Emotion emotion = Emotion.normal;

        /// <summary>
        /// The setter swaps the whole dictionary, so the replacement must also contain every
        /// ModelType key.
        /// </summary>
        public Dictionary<ModelType, EquipArtifact> EquipArtifacts
        {
            set { this.equipArtifacts = value; }
            get { return this.equipArtifacts; }
        }

        private bool showWeapon_ = true;
        /// <summary>
        /// Hiding weapons also changes the motion: FindAnimatorControllerFileName returns the
        /// scenario motion and the base avatar switches. For that reason the setter restarts
        /// ChangeAnimatorController on every assignment, even when the value does not change.
        /// </summary>
        public bool ShowWeapon
        {
            get
            {
                return showWeapon_;
            }
            set
            {
                showWeapon_ = value;

                if (mainweaponModel != null)
                {
                    mainweaponModel.SetActive(value);
                }
                if (subweaponModel != null)
                {
                    subweaponModel.SetActive(value);
                }
                CoroutineWrapper.BeginCoroutine(
                        ChangeAnimatorController()
                        , this);
            }
        }

        public Emotion Emotion
        {
            get { return emotion; }
        }

        public GameObject mainweaponModel { get; protected set; }
        public GameObject subweaponModel { get; protected set; }

        /// <summary>
        /// Passed to actor.BuildMotion; derived classes can override it to change how the motion is
        /// built.
        /// </summary>
        protected virtual bool needSettings { get { return true; } }

        /// <summary>
        /// Returns null for a missing or empty handle, or when the asset is not an
        /// ArtifactIntegrateObject. Otherwise it asks that object for the model stored under
        /// modelName.
        /// </summary>
        protected static GameObject GetObjectModelFromHandle(ResourcesFileHandle handle, string modelName)
        {
            if (handle == null || !handle.IsValid())
            {
                return null;
            }

            ArtifactIntegrateObject ao = handle.Get() as ArtifactIntegrateObject;
            if (ao == null)
            {
                return null;
            }
            return ao.GetModel(modelName);
        }

        /// <summary>
        /// Same lookup as GetObjectModelFromHandle, but returns the integrate object's texture list
        /// instead of a model.
        /// </summary>
        protected static ArtifactTextureListObject GetObjectTextureListFromHandle(ResourcesFileHandle handle)
        {
            if (handle == null || !handle.IsValid())
            {
                return null;
            }

            ArtifactIntegrateObject ao = handle.Get() as ArtifactIntegrateObject;
            if (ao == null)
            {
                return null;
            }
            return ao.GetTextureList();
        }

        /// <summary>
        /// The dictionary entries are created first, because later steps index into them. Only the
        /// Animator avatars are kept from the two base prefabs; the prefabs are never instantiated.
        /// </summary>
        public virtual void Awake()
        {
            if (actor == null)
            {
                actor = this.GetComponentInChildren<App.View.Actor.ActorAvatar>();
            }

            var array = Enum.GetValues(typeof(ModelType));
            foreach (ModelType type in array)
            {
                equipArtifacts[type] = new EquipArtifact();
            }

            GameObject obj = Resources.Load("InBuild/Avatar/Base/Base_joint_battle") as GameObject;
            battleAvatar = obj.GetComponent<Animator>().avatar;

            obj = Resources.Load("InBuild/Avatar/Base/Base_joint3") as GameObject;
            scenarioAvatar = obj.GetComponent<Animator>().avatar;
        }

        /// <summary>
        /// Reapplies the stored emotion's eye and mouth, then starts the blink and talk loops by
        /// string name so that OnDisable can stop them by the same names.
        /// </summary>
        public void OnEnable()
        {
            CoroutineWrapper.BeginCoroutine(SetEye(this.Emotion), this);
            CoroutineWrapper.BeginCoroutine(SetMouth(this.Emotion), this);
            StartCoroutine("AutoBlink");
            StartCoroutine("AutoTalk");
        }

        public void OnDisable()
        {
            StopCoroutine("AutoBlink");
            StopCoroutine("AutoTalk");
        }

        /// <summary>
        /// Destroys the weapon instances; the resource handles in equipArtifacts are not released
        /// here.
        /// </summary>
        public void OnDestroy()
        {
            ClearModel();
        }

        /// <summary>
        /// Does nothing until SetFaceMesh has found an eye renderer. The cached texture is reused
        /// unless it is missing or its name does not contain the file name the eye master gives for
        /// this emotion. A missing texture is looked up first in the SyResources cache and, failing
        /// that, loaded asynchronously.
        /// </summary>
        protected IEnumerator SetEye(Emotion emotion)
        {
            if (eyeMesh == null)
            {
                yield break;
            }

            if (avatar == null)
            {
                DebugWrap.LogError("avatar is null");
            }
            EyeType eye = avatar.GetEyeMaster();
            if (eye == null)
            {
                DebugWrap.LogError("eye master is null");
            }
            Texture eye_tex = (emotion == Emotion.blink ? blinkEyeTexture : eyeTexture);
            string fileName = eye.GetTextureFileName(emotion);
            // The name test uses a substring match, so a cached texture whose name contains the
            // requested file name counts as current.
            if (eye_tex == null || (!string.IsNullOrEmpty(fileName) && eye_tex.name.IndexOf(fileName) < 0))
            {
                // eye texture
                object texture = Sy.Util.SyResources.FindCache(eye.GetTexturePath(emotion), fileName);
                if (texture == null)
                {
                    // The callback writes the captured local variable, and the yield waits for the
                    // load coroutine, so the texture is set before the cast below reads it.
                    yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.Load(eye.GetTexturePath(emotion), false, (Sy.Util.SyResources.Handle handle) =>
                    {
                        texture = handle.GetObject(fileName, true);
                    }), this);
                }
                // The result is stored in the blink or the normal cache, so the next call with the
                // same kind of emotion skips the lookup.
                eye_tex = (Texture)texture;
                if (emotion == Emotion.blink)
                {
                    blinkEyeTexture = eye_tex;
                }
                else
                {
                    eyeTexture = eye_tex;
                }
            }
            if (eyeMesh && eyeMesh.material)
            {
                eyeMesh.material.SetTexture(EYE_TEXTURE_NAME, eye_tex);
            }

            string maskFileName = eye.GetMaskFileName(emotion);
            // A mask is applied only when the master gives a non-empty name that does not contain
            // the fixed token. Otherwise the mask slot is set to null so that the previous
            // emotion's mask does not stay visible.
            if (!string.IsNullOrEmpty(maskFileName) && !maskFileName.Contains("oame000000_m"))
            {
                // Unlike the eye texture, a cached mask is reused whenever it is non-null, with no
                // name check; SetEmotion clearing the cache is what makes a new emotion fetch its
                // own mask.
                Texture eye_mask = (emotion == Emotion.blink ? blinkEyeMask : eyeMask);
                // eye texture
                if (eye_mask == null)
                {
                    object mask = Sy.Util.SyResources.FindCache(eye.GetMaskPath(emotion), maskFileName);
                    if (mask == null)
                    {
                        yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.Load(eye.GetMaskPath(emotion), false, (Sy.Util.SyResources.Handle handle) =>
                        {
                            // The callback asks the master for the mask name again instead of
                            // reusing maskFileName; both come from the same emotion.
                            mask = handle.GetObject(eye.GetMaskFileName(emotion), true);
                        }), this);
                    }
                    eye_mask = (Texture)mask;
                    if (emotion == Emotion.blink)
                    {
                        blinkEyeMask = eye_mask;
                    }
                    else
                    {
                        eyeMask = eye_mask;
                    }
                }
                // set eye color
                if (eyeMesh && eyeMesh.material)
                {
                    eyeMesh.material.SetTexture(EYEMASK_TEXTURE_NAME, eye_mask);
                }
            }
            else
            {
                if (eyeMesh && eyeMesh.material)
                {
                    eyeMesh.material.SetTexture(EYEMASK_TEXTURE_NAME, null);
                }
            }
        }

        /// <summary>
        /// Keeps no texture field of its own; every call looks in the SyResources cache first.
        /// AutoTalk calls it about every 0.15 to 0.2 seconds, so after the first load most calls
        /// are cache hits.
        /// </summary>
        protected IEnumerator SetMouth(Emotion emotion)
        {
            if (mouthMesh == null)
            {
                yield break;
            }

            // mouth texture
            object texture = Sy.Util.SyResources.FindCache(avatar.GetMouthMaster().GetTexturePath(emotion), avatar.GetMouthMaster().GetTextureFileName(emotion));
            if (texture == null)
            {
                yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.Load(avatar.GetMouthMaster().GetTexturePath(emotion), false, (Sy.Util.SyResources.Handle handle) =>
                {
                    texture = handle.GetObject(avatar.GetMouthMaster().GetTextureFileName(emotion), true);
                }), this);
            }
            if (mouthMesh && mouthMesh.material)
            {
                // The "as" cast turns an asset that is not a Texture into null, which clears the
                // mouth slot.
                mouthMesh.material.SetTexture(MOUTH_TEXTURE_NAME, texture as Texture);
            }
        }

        /// <summary>
        /// Must be run as a coroutine, because the body only executes when the iterator is stepped.
        /// A repeated emotion, blink and talk are all ignored. When the object is inactive, only
        /// the state changes, and OnEnable applies the eye and mouth later.
        /// </summary>
        public IEnumerator SetEmotion(Emotion emotion)
        {
            if (this.emotion == emotion)
            {
                yield break;
            }

            if (emotion == Emotion.blink || emotion == Emotion.talk)
            {
                yield break;
            }

            // Clearing all four caches makes the next SetEye fetch textures and masks for the new
            // emotion instead of reusing the old ones.
            this.emotion = emotion;
            eyeTexture = null;
            eyeMask = null;
            blinkEyeTexture = null;
            blinkEyeMask = null;
            if (gameObject.activeSelf)
            {
                yield return CoroutineWrapper.BeginCoroutine(SetEye(emotion), this);
                yield return CoroutineWrapper.BeginCoroutine(SetMouth(emotion), this);
            }
        }

        /// <summary>
        /// Has no null check on eyeMesh, so SetFaceMesh must have found an eye renderer first.
        /// UnityUtil.ConvertToColor turns the master's color value into a Unity Color.
        /// </summary>
        protected void SetEyeColor()
        {
            EyeColor eyeColor = avatar.GetEyeColorMaster();
            // Master情報からColorの値に変換
            Color color = UnityUtil.ConvertToColor(eyeColor.color);
            // set eye color
            eyeMesh.material.SetColor(EYE_COLOR_PROPERTY, color);
        }

        /// <summary>
        /// The same colour goes to the eye, mouth and skin materials through one shared property
        /// name; each renderer that is absent is skipped.
        /// </summary>
        protected void SetSkinColor()
        {
            SkinColor skin = avatar.GetSkinColorMaster();
            // Master情報からColorの値に変換
            Color color = UnityUtil.ConvertToColor(skin.color);
            // set skin color
            if (eyeMesh != null && eyeMesh.material != null)
            {
                eyeMesh.material.SetColor(SKIN_COLOR_PROPERTY, color);
            }
            if (mouthMesh != null && mouthMesh.material != null)
            {
                mouthMesh.material.SetColor(SKIN_COLOR_PROPERTY, color);
            }
            if (skinMesh != null && skinMesh.material != null)
            {
                skinMesh.material.SetColor(SKIN_COLOR_PROPERTY, color);
            }
        }

        /// <summary>
        /// The hair colour is also written into the eye material, and eyeMesh is used without a
        /// null check. hairMesh is optional.
        /// </summary>
        protected void SetHairColor()
        {
            HairColor hairColor = avatar.GetHairColorMaster();
            // Master情報からColorの値に変換
            Color color = UnityUtil.ConvertToColor(hairColor.color);
            // set hair color
            eyeMesh.material.SetColor(HAIR_COLOR_PROPERTY, color);
            if (hairMesh != null)
                hairMesh.material.SetColor(HAIR_COLOR_PROPERTY, color);
        }

        /// <summary>
        /// Loads the motion bundle, decides whether the sub weapon is a dual weapon, chooses a
        /// controller name, sets the base avatar and hands the controller to the actor. For
        /// example, with ShowWeapon false it uses scenarioAvatar and ScenarioMotion[gender]
        /// whatever the weapons are.
        /// </summary>
        protected virtual IEnumerator ChangeAnimatorController()
        {
            if (actor == null)
            {
                DebugWrap.LogError("actor is null");
                yield break;
            }
            Animator animator = actor.GetComponent<Animator>();
            if (animator == null)
            {
                DebugWrap.LogError("animator is null");
                yield break;
            }
            yield return CoroutineWrapper.BeginCoroutine(Sy.Util.SyResources.Load("avatar/motion", false, (Sy.Util.SyResources.Handle handle) =>
            {
                var artifact = equipArtifacts[ModelType.Mainweapon];
                bool isDual = false;

                if (equipArtifacts[ModelType.Subweapon] != null && equipArtifacts[ModelType.Subweapon].Model != null)
                {
                    // Dual mode depends only on the sub slot's master isDual flag, looked up
                    // through the master cache by artifactMasterId.
                    var subMaster = MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(equipArtifacts[ModelType.Subweapon].Model.artifactMasterId);
                    if (subMaster != null && subMaster.isDual)
                    {
                        isDual = true;
                    }
                }

                string motionName = FindAnimatorControllerFileName(artifact, avatar.gender, ShowWeapon, isDual);
                // ベースのアバターをセット

                animator.avatar = ShowWeapon ? battleAvatar : scenarioAvatar;

                // 武器別のモーションをセット
                var controller = handle.GetObject<RuntimeAnimatorController>("common/" + motionName, true);

                actor.BuildMotion(
                                    controller,
                                    needSettings);
            }), this);
        }

        // avatatの持ってるアイテムの情報からEquipArtifactに適切な情報を入れます
        // 同一の場合は変更なしで更新をスルーしますが、色が変わっている場合は例外でModelを出し直します
        protected bool UpdateArtifacts(Dictionary<string, App.Model.Artifact.Artifact> artifacts)
        {
            // Reset on every call and set again only when the Subweapon slot holds a matching dual
            // weapon, so AdjustHandModel always compares against the latest list.
            dualWeaponArtifactId = 0;
            foreach (ModelType type in Enum.GetValues(typeof(ModelType)))
            {
                if (type == ModelType.Hair)
                {//髪型は現状存在しないので無視する
                    continue;
                }
                // For example, ModelType.Mainweapon has value 1, which becomes the Position with
                // value 1, and that member's name is the key looked up in artifacts.
                var position = ((Artifact.Position)type).ToString();

                bool colorDifferent = false;
                // 色の差分
                if (equipArtifacts[type].Model != null &&
                    equipArtifacts[type].Model.color != null &&
                    artifacts.ContainsKey(position) &&
                    equipArtifacts[type].Model.artifactId == artifacts[position].artifactId)
                {
                    // Only the stored artifact's colour count is walked. With an old list of [a,
                    // b, c] and a new one of [a, b], index 2 is past the new count, so the colours
                    // are different.
                    for (int i = 0; i < equipArtifacts[type].Model.color.Count; i++)
                    {
                        if (artifacts[position].color.Count <= i)
                        {
                            colorDifferent = true;
                            break;
                        }

                        if (equipArtifacts[type].Model.color[i] != artifacts[position].color[i])
                        {
                            colorDifferent = true;
                            break;
                        }
                    }
                }

                // 新しいアーティファクトに差し替え
                if (artifacts.ContainsKey(position) && !artifacts[position].stealth)
                {
                    // 以前のアーティファクトとちがう
                    if (equipArtifacts[type].Model == null ||
                        equipArtifacts[type].Model.artifactId != artifacts[position].artifactId ||
                        equipArtifacts[type].Model.artifactMasterId != artifacts[position].artifactMasterId ||
                        colorDifferent ||
                        currentGender != avatar.gender)
                    {
                        equipArtifacts[type].Model = artifacts[position];

                        // A face artifact with no model file for this gender updates Model but
                        // sets no NeedUpdate and starts no load; continue also skips the weapon
                        // check below, which cannot apply to the face slot.
                        if ((position == Artifact.Position.face.ToString()) && string.IsNullOrEmpty(artifacts[position].Master.GetModelFileName(avatar.gender, string.Empty)))
                        {
                            continue;
                        }

                        // The load runs without being awaited. Handles arrive later through
                        // UpdateEquipArtifactResource, so NeedUpdate can be true before the
                        // resources exist.
                        equipArtifacts[type].NeedUpdate = true;
                        // 非同期で装備のロードを行う（終わり次第instanceつくったり装備位置あわせたりする）
                        CoroutineWrapper.BeginCoroutine(LoadEquipModel(equipArtifacts, type, avatar.gender), this);
                    }

                    // 現在の武器情報を更新
                    if (type == ModelType.Subweapon)
                    {
                        // A one-handed dual weapon whose master position is mainweapon, placed in
                        // the Subweapon slot, has its master id recorded; AdjustHandModel matches
                        // that id to put it in the left hand.
                        if (equipArtifacts[type].Model.Master != null &&
                            equipArtifacts[type].Model.Master.position == Artifact.Position.mainweapon &&
                            !equipArtifacts[type].Model.Master.IsInBothHands &&
                            equipArtifacts[type].Model.Master.isDual
                        )
                        {
                            // 現在表示している片手双剣は右手
                            dualWeaponArtifactId = equipArtifacts[type].Model.Master.id;
                        }
                    }
                }
                else if (equipArtifacts[type].Model != null)
                {
                    // 欠如しているなら表示しない
                    equipArtifacts[type].Model = null;
                    // Only Resource and ResourceSub are released here; the Default handles and
                    // MeshInstance stay until the next rebuild.
                    equipArtifacts[type].NeedUpdate = true;

                    if (equipArtifacts[type].Resource.IsValid())
                    {
                        equipArtifacts[type].Resource.Clear();
                    }
                    if (equipArtifacts[type].ResourceSub.IsValid())
                    {
                        equipArtifacts[type].ResourceSub.Clear();
                    }
                }
            }

            // 武器スキン変更などの差し替え
            if (equipArtifacts[ModelType.Mainweapon].NeedUpdate || equipArtifacts[ModelType.Subweapon].NeedUpdate)
            {
                equipArtifacts[ModelType.Mainweapon].NeedUpdate = true;
                equipArtifacts[ModelType.Subweapon].NeedUpdate = true;
            }

            // Tells the caller whether any slot is flagged for a rebuild, so it can decide whether
            // to call UpdateAllMesh.
            return equipArtifacts.Values.Any(a => a.NeedUpdate);
        }

        /// <summary>
        /// Checks in priority order: weapons hidden, then dual wielding, then the main weapon
        /// master's own motion, then bare hands. Each table is indexed by gender, so gender must be
        /// a valid index into these arrays.
        /// </summary>
        static protected string FindAnimatorControllerFileName(EquipArtifact artifact, int gender, bool showWeapon, bool isDual)
        {
            if (!showWeapon)
            {
                // 武器非表示の場合はそれに応じたモーション（パンチやハンマー状態を無くす）
                return Artifact.ScenarioMotion[gender];
            }

            if (isDual)
            {
                return Artifact.DualWeaponMotion[gender];
            }

            if (showWeapon && artifact != null && artifact.Model != null)
            {
                // 武器種をみてそれに併せたモーションを当てる予定
                var master = MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID(artifact.Model.artifactMasterId);
                if (master != null)
                {
                    return master.GetMotionFileName(gender);
                }
            }

            // 何も無い場合はデフォルトに戻す
            return Artifact.BareHandsMotion[gender];
        }

        /// <summary>
        /// Starts the loads and ends at once, so this coroutine finishing does not mean the
        /// resources are loaded. A knuckle loads twice from the same master, once as mainweapon and
        /// once as subweapon. Any other artifact loads for its master's own position, but the
        /// result is stored under the slot type.
        /// </summary>
        static private IEnumerator LoadEquipModel(Dictionary<ModelType, EquipArtifact> equipArtifacts, ModelType type, int gender)
        {
            var artifact = equipArtifacts[type];

            // 武器なら装備位置用のメッシュを作っておく
            if (type == ModelType.Mainweapon)
            {
                // A new main weapon forces the sub weapon to rebuild too, since knuckles and dual
                // placement draw on the main slot.
                equipArtifacts[ModelType.Subweapon].NeedUpdate = true;
            }

            if (artifact.Model.Master.subtype == Artifact.SubType.knuckle)
            {
                ArtifactResources.LoadArtifactScriptableObject(
                    artifact.Model.Master,
                    gender,
                    Artifact.Position.mainweapon,
                    handle =>
                    {
                        UpdateEquipArtifactResource(handle, equipArtifacts, ModelType.Mainweapon);
                    });

                ArtifactResources.LoadArtifactScriptableObject(
                    artifact.Model.Master,
                    gender,
                    Artifact.Position.subweapon,
                    handle =>
                    {
                        UpdateEquipArtifactResource(handle, equipArtifacts, ModelType.Subweapon);
                    });
            }
            else
            {
                ArtifactResources.LoadArtifactScriptableObject(
                    artifact.Model.Master,
                    gender,
                    artifact.Model.Master.position,
                    handle =>
                    {
                        UpdateEquipArtifactResource(handle, equipArtifacts, type);
                    });
            }
            yield break;
        }

        /// <summary>
        /// When the main weapon is a knuckle, a Subweapon result goes to the main entry's Sub
        /// fields, and InstantiateArtifactMesh reads it from there. The model and texture list come
        /// from the same integrate object, so one handle instance is stored in both fields of the
        /// pair.
        /// </summary>
        private static void UpdateEquipArtifactResource(ResourcesFileHandle handle, Dictionary<ModelType, EquipArtifact> dic, ModelType type)
        {
            // グローブは右手のハンドルを使う
            if (type == ModelType.Subweapon
                && dic[ModelType.Mainweapon].Model != null
                && dic[ModelType.Mainweapon].Model.Master.subtype == Artifact.SubType.knuckle)
            {
                dic[ModelType.Mainweapon].ResourceSub = handle;
                dic[ModelType.Mainweapon].ResourceSubTextureList = handle;
            }
            else
            {
                dic[type].Resource = handle;
                dic[type].ResourceTextureList = handle;
            }
        }

        /// <summary>
        /// Returns the existing instance untouched when no rebuild is flagged. Otherwise it
        /// destroys the old child before creating the new one, builds a textured copy and returns
        /// the result of ApplyTexture.
        /// </summary>
        protected static GameObject UpdateWeaponMesh(Dictionary<ModelType, EquipArtifact> equipArtifacts, ModelType type, int gender, GameObject parent)
        {
            if (!equipArtifacts[type].NeedUpdate)
            {
                return equipArtifacts[type].MeshInstance;
            }

            // 瞬間的に２つ同時に表示されると微妙なので、直ちに以前の参照先は消しておく
            if (equipArtifacts[type].MeshInstance != null)
            {
                Destroy(equipArtifacts[type].MeshInstance);
            }

            equipArtifacts[type].MeshInstance = InstantiateArtifactMesh(equipArtifacts, type, gender, parent);
            ArtifactTextureListObject objTextureList = InstantiateArtifactTextureList(equipArtifacts, type);

            return ApplyTexture(equipArtifacts[type].MeshInstance, objTextureList);
        }

        /// <summary>
        /// Returns null when the instance, the texture list or its textures are missing. Otherwise
        /// one new material with textures[0] as the main texture is shared by every renderer,
        /// including inactive ones, and MaterialAttacher.Set decides per renderer using the
        /// weapon-effect path table.
        /// </summary>
        public static GameObject ApplyTexture(GameObject instance, ArtifactTextureListObject textureListObj)
        {
            if (instance == null || textureListObj == null)
            {
                return null;
            }

            Texture2D[] textures = textureListObj.GetTextures();
            if (textures == null || textures.Length == 0)
            {
                return null;
            }

            if (baseShaderCache == null)
            {
                baseShaderCache = Shader.Find(AvatarAbstract.SHADER_NAME);
            }

            Material mat = new Material(baseShaderCache);
            mat.SetTexture(MAIN_TEXTURE_NAME, textures[0]);
            Renderer[] rends = instance.GetComponentsInChildren<Renderer>(true);

            var dictEffectTarget = textureListObj.GetDictEffectObjectPathToMaterial(ArtifactResources.GetTextureWeaponEffect());

            foreach (var rend in rends)
            {
                MaterialAttacher.Set(dictEffectTarget, rend, mat);
            }

            return instance;
        }

        /// <summary>
        /// Picks a handle and a model file name for the slot. The file name comes from
        /// GetModelFileName with the slot name in lower case; for example, Subweapon becomes
        /// "subweapon". When no handle was chosen, it falls back to ResourceDefault. Armour slots
        /// then use the default model name, while weapon slots keep the name worked out above,
        /// possibly empty.
        /// </summary>
        protected static GameObject InstantiateArtifactMesh(Dictionary<ModelType, EquipArtifact> equipArtifacts, ModelType type, int gender, GameObject parent)
        {
            ResourcesFileHandle objModel = null;
            var equip = equipArtifacts[type];
            string fileName = string.Empty;
            switch (type)
            {
                case ModelType.Mainweapon:
                    if (equip.Resource.IsValid())
                    {
                        objModel = equip.Resource;
                    }
                    if (equip.Model != null)
                    {
                        fileName = equip.Model.Master.GetModelFileName(gender, type.ToString().ToLower());
                    }
                    break;
                case ModelType.Subweapon:
                    // グローブはちょっと特殊
                    if (equipArtifacts[ModelType.Mainweapon].Model != null
                        && equipArtifacts[ModelType.Mainweapon].Model.Master.subtype == Artifact.SubType.knuckle)
                    {
                        // For a knuckle, the left-hand model is read from the main entry's
                        // ResourceSub, with the file name taken from the main weapon's master.
                        objModel = equipArtifacts[ModelType.Mainweapon].ResourceSub;
                        if (equipArtifacts[ModelType.Mainweapon].Model != null)
                        {
                            // アーティファクトマスタの位置情報は変わらないので、左右で位置は同じでOK
                            fileName = equipArtifacts[ModelType.Mainweapon].Model.Master.GetModelFileName(gender, type.ToString().ToLower());
                        }
                    }
                    else
                    {
                        objModel = equipArtifacts[type].Resource;
                        if (equip.Model != null)
                        {
                            fileName = equip.Model.Master.GetModelFileName(gender, type.ToString().ToLower());
                        }
                    }
                    break;
                default:
                    if (equip.Model != null)
                    {
                        objModel = equipArtifacts[type].Resource;
                        if (equip.Model != null)
                        {
                            fileName = equip.Model.Master.GetModelFileName(gender, type.ToString().ToLower());
                        }
                    }
                    break;
            }

            if (objModel == null)
            {
                objModel = equipArtifacts[type].ResourceDefault;
                if (type != ModelType.Mainweapon && type != ModelType.Subweapon)
                {
                    fileName = Artifact.GetDefaultModelFileName(type.ToString().ToLower(), gender);
                }
            }

            // Returns null when the handle is empty, is not an integrate object, or has no model
            // under fileName; in that case nothing is added under parent.
            GameObject model = GetObjectModelFromHandle(objModel, fileName);

            if (model == null)
            {
                return null;
            }

            // prefabはここで差し替える
            return UnityUtil.AddChild(parent, model);
        }

        /// <summary>
        /// Mirrors InstantiateArtifactMesh's choice of handle but returns a copy made with
        /// Object.Instantiate, so the texture list held by the loaded asset is not the object
        /// passed on to ApplyTexture.
        /// </summary>
        public static ArtifactTextureListObject InstantiateArtifactTextureList(Dictionary<ModelType, EquipArtifact> equipArtifacts, ModelType type)
        {
            ResourcesFileHandle res = null;
            var equip = equipArtifacts[type];
            switch (type)
            {
                case ModelType.Mainweapon:
                    // The main-weapon texture list is used only when Resource is valid;
                    // UpdateEquipArtifactResource fills both fields with the same handle.
                    if (equip.Resource.IsValid())
                    {
                        res = equip.ResourceTextureList;
                    }
                    break;
                case ModelType.Subweapon:
                    // 片手の場合はMainweaponにロードしている
                    // グローブはちょっと特殊なので右手を使います
                    if (equipArtifacts[ModelType.Mainweapon].Model != null)
                    {
                        // A knuckle in the main slot supplies the sub weapon's textures from its
                        // Sub pair, even if the Subweapon slot is empty.
                        if (equipArtifacts[ModelType.Mainweapon].Model.Master.subtype == Artifact.SubType.knuckle)
                        {
                            res = equipArtifacts[ModelType.Mainweapon].ResourceSubTextureList;
                        }
                        else if (equip.Model != null)
                        {
                            res = equip.ResourceTextureList;
                        }
                    }
                    else if (equip.Model != null)
                    {
                        res = equip.ResourceTextureList;
                    }
                    break;
                default:
                    if (equip.Model != null)
                    {
                        res = equip.ResourceTextureList;
                    }
                    break;
            }

            // No chosen handle means the slot's default texture list is used.
            if (res == null)
            {
                res = equip.ResourceDefaultTextureList;
            }

            ArtifactTextureListObject objTextureList = GetObjectTextureListFromHandle(res);

            if (objTextureList == null)
            {
                return null;
            }

            return UnityEngine.Object.Instantiate<ArtifactTextureListObject>(objTextureList);
        }


        /// <summary>
        /// Only the two weapons are rebuilt here, both first parented to this object;
        /// AdjustHandModel has to run afterwards to move them onto hand nodes.
        /// </summary>
        protected virtual void UpdateAllMesh()
        {
            if (gameObject == null)
            {
                DebugWrap.LogError("AvatarAbstract gameObject is null!!");
                return;
            }

            // ３Ｄモデル系を一括で行う
            mainweaponModel = UpdateWeaponMesh(equipArtifacts, ModelType.Mainweapon, avatar.gender, this.gameObject);
            subweaponModel = UpdateWeaponMesh(equipArtifacts, ModelType.Subweapon, avatar.gender, gameObject);
        }

        /// <summary>
        /// Reparents each weapon to its node and resets its local transform so it sits exactly on
        /// the node. The slot's Model and Master are read without null checks, so a weapon instance
        /// must only exist while its slot has a model. Nothing moves when actor is null.
        /// </summary>
        protected void AdjustHandModel()
        {
            if (actor != null)
            {
                if (mainweaponModel != null)
                {
                    mainweaponModel.transform.parent = GetAttachNode(equipArtifacts[ModelType.Mainweapon].Model.Master.subtype, ModelType.Mainweapon, false);
                    mainweaponModel.transform.localPosition = Vector3.zero;
                    mainweaponModel.transform.localRotation = Quaternion.identity;
                    mainweaponModel.transform.localScale = Vector3.one;
                }

                if (subweaponModel != null)
                {
                    // グローブは専用処理
                    if (mainweaponModel != null && equipArtifacts[ModelType.Mainweapon].Model.Master.subtype == Artifact.SubType.knuckle)
                    {
                        subweaponModel.transform.parent = GetAttachNode(equipArtifacts[ModelType.Mainweapon].Model.Master.subtype, ModelType.Subweapon, false);
                    }
                    else
                    {
                        // 片手双剣はどちらの手に持たせるとよいかを見る
                        var isDual = equipArtifacts[ModelType.Subweapon].Model.Master.position == Artifact.Position.mainweapon && equipArtifacts[ModelType.Subweapon].Model.Master.id == dualWeaponArtifactId;

                        subweaponModel.transform.parent = GetAttachNode(equipArtifacts[ModelType.Subweapon].Model.Master.subtype, ModelType.Subweapon, isDual);
                    }
                    subweaponModel.transform.localPosition = Vector3.zero;
                    subweaponModel.transform.localRotation = Quaternion.identity;
                    subweaponModel.transform.localScale = Vector3.one;
                }
            }
        }

        /// <summary>
        /// The right hand is the default. Harp, lute or isDual give the left hand, and that test
        /// comes first, so a dual flag wins over the shield rule. Shields go to shieldNode, and a
        /// knuckle uses the right elbow for the main slot and the left elbow otherwise. For
        /// example, light_shield with isDual false returns shieldNode.
        /// </summary>
        protected Transform GetAttachNode(Artifact.SubType subType, ModelType modelType, bool isDual = false)
        {
            Transform trans = this.actor.rightHandNode;

            if (subType == Artifact.SubType.harp || subType == Artifact.SubType.lute || isDual)
            {
                trans = this.actor.leftHandNode;
            }
            else if (subType == Artifact.SubType.light_shield || subType == Artifact.SubType.heavy_shield)
            {
                trans = this.actor.shieldNode;
            }
            else if (subType == Artifact.SubType.knuckle)
            {
                trans = (modelType == ModelType.Mainweapon) ? this.actor.rightElbowNode : this.actor.leftElbowNode;
            }
            return trans;
        }

        /// <summary>
        /// Blinks only while autoBlink is set and the emotion is normal. It shows the blink eye for
        /// 0.05 to 0.1 seconds, then waits 0.2 to 3 seconds, so cycles last roughly 0.25 to 3.1
        /// seconds plus any load time. Yielding 0 waits one frame, which keeps the loop from
        /// spinning within a frame.
        /// </summary>
        private IEnumerator AutoBlink()
        {
            while (true)
            {
                if (autoBlink && this.Emotion == Emotion.normal)
                {
                    yield return CoroutineWrapper.BeginCoroutine(SetEye(Emotion.blink), this);
                    yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.1f));
                    // Reads Emotion again instead of assuming normal, so an emotion set during the
                    // blink is shown when the eye opens.
                    yield return CoroutineWrapper.BeginCoroutine(SetEye(this.Emotion), this);
                    yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 3f));
                }
                yield return 0;
            }
        }

        /// <summary>
        /// Keeps canTalk and recomputes it only when the emotion or the autoTalk flag changes. The
        /// mouth then alternates between talk and the current emotion, 0.15 to 0.2 seconds each,
        /// giving open-and-close cycles of about 0.3 to 0.4 seconds.
        /// </summary>
        private IEnumerator AutoTalk()
        {
            bool canTalk = false;
            Emotion? currentEmotion = null;
            bool currentTalk = false;
            while (true)
            {
                if (currentEmotion == null || currentEmotion != this.Emotion || currentTalk != autoTalk)
                {
                    currentEmotion = this.Emotion;
                    currentTalk = autoTalk;
                    // 喋る表情か
                    canTalk = this.autoTalk && (talkEmotions.FindIndex(a => a == this.Emotion) != -1);
                }
                if (canTalk)
                {
                    yield return CoroutineWrapper.BeginCoroutine(SetMouth(Emotion.talk), this);
                    yield return new WaitForSeconds(UnityEngine.Random.Range(0.15f, 0.2f));
                    yield return CoroutineWrapper.BeginCoroutine(SetMouth(this.Emotion), this);
                    yield return new WaitForSeconds(UnityEngine.Random.Range(0.15f, 0.2f));
                }
                yield return 0;
            }
        }

        /// <summary>
        /// Destroys both weapon instances and nulls the references; derived classes can override
        /// this to clear more.
        /// </summary>
        protected virtual void ClearModel()
        {
            Destroy(mainweaponModel);
            Destroy(subweaponModel);
            mainweaponModel = null;
            subweaponModel = null;
        }

        /// <summary>
        /// Matches renderer names exactly against "eye", "mouth" and "skin"; if a name appears more
        /// than once, the last one found wins. GetComponentsInChildren without true skips inactive
        /// children, and hairMesh is not set here.
        /// </summary>
        protected void SetFaceMesh(GameObject obj)
        {
            var rends = obj.GetComponentsInChildren<Renderer>();
            foreach (var rend in rends)
            {
                if (rend.name == EYE_MESH_NAME)
                {
                    eyeMesh = rend;
                }
                else if (rend.name == MOUTH_MESH_NAME)
                {
                    mouthMesh = rend;
                }
                else if (rend.name == SKIN_MESH_NAME)
                {
                    skinMesh = rend;
                }
            }
        }

        // 照合用
        protected int dualWeaponArtifactId = 0;
    }
}
