/*
 * Shows one world's tile on the world map: its image, lock overlay, chapter label, name, grade
 * stars and new badge. Awake resolves the normal and highlight atlases and leaves the tile locked
 * until Init receives a world. Init then picks the locked or open state, sets the stars from the
 * world's status, and reads the display name from the master cache. Lock and Open switch the
 * overlay and the button tint and keep IsLocked in step. Two animations play a grade unlock and a
 * world unlock, the second as a coroutine.
 */
using System.Collections;
using App.Controller.WorldMap;
using App.Model.Master;
using App.Util;
using App.View.Common;
using Holoville.HOTween;
using UnityEngine;
using World = App.Model.Quest.World;

namespace App.View.WorldMap
{
    public class WorldInfoView : MonoBehaviour
    {
        //main data
        #region SERIALIZE_FIELD
        [SerializeField]
        private UISprite worldImage;
        [SerializeField]
        private UISprite lockImage;
        [SerializeField]
        private XffectLoaderOnNgui xffectLoader;
        [SerializeField]
        private TextView chapterNo;
        [SerializeField]
        private TextView worldName;
        [SerializeField]
        private GameObject infoRoot;
        [SerializeField]
        private WorldMapDialogController controller;
        [SerializeField]
        private UISprite star1;
        [SerializeField]
        private UISprite star2;
        [SerializeField]
        private UISprite star3;
        [SerializeField]
        private UISprite newIcon;
        [SerializeField]
        private int worldId;
        #endregion


        public int WorldId
        {
            get { return worldId; }
        }

        public string WorldName
        {
            get { return worldName.text; }
        }

        public World World { get { return worldData; } }
        public UISprite LockImage { get { return lockImage; } }
        public UISprite WorldImage { get { return worldImage; } }
        /// <summary>
        /// True after Lock and false after Open; Open does nothing unless this is true, so the
        /// unlock animation has to lock first.
        /// </summary>
        public bool IsLocked { get; private set; }

        private UIAtlas highlightAtlas;
        private UIAtlas normalAtlas;

        private UIButtonAnimation worldImageButton;

        private World worldData;

        public int highLightDepth = 10;

        private void Awake()
        {
            //create atlas data reference 
            worldImageButton = worldImage.gameObject.GetComponent<UIButtonAnimation>();
            worldImageButton.isAnimationOverideOnStart = false;
            normalAtlas = Stage.iconAtlasList.GetAtlasByAtlasName("WorldField");
            highlightAtlas = Stage.iconAtlasList.GetAtlasByAtlasName("WorldField_highlight");
            // The highlight atlas's material now uses the normal atlas's texture, so the two
            // atlases share one texture and HighLight only swaps which atlas the sprite uses.
            highlightAtlas.spriteMaterial.mainTexture = normalAtlas.spriteMaterial.mainTexture;

            //Reference from normal

            this.HighLight(false);
            this.Init(null);
        }

        public void Init(World world)
        {
            worldData = world;

            if (world != null)
            {
                BattleServer.Shared.UnityWrap.DebugWrap.Log(world.world_id + ": " + world.status);
            }

            // A missing world counts as closed, so the Init(null) call from Awake takes this
            // branch and shows the lock overlay.
            if (world == null || world.status == World.WorldStatusType.closed)
            {
                Lock();
            }
            else
            {
                Open();

                // Labyrinth, week and event worlds have no grade stars and, below, get an empty
                // chapter label; only other worlds get star sprites from their status.
                if (world.IsLabyrinthWorld || world.IsWeekWorld || world.IsEventWorld)
                {
                    setStarsStatus(false);
                }
                else
                {
                    this.setStarsFromStatus(world.status);
                }

                chapterNo.text = "Chapter " + world.world_id;

                if( world.IsEventWorld || world.IsWeekWorld || world.IsLabyrinthWorld ){
                    chapterNo.text = string.Empty;
                }

                var worldMaster = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.WorldCacher, App.Model.Master.World>.Instance().FindFromID(world.world_id);
                worldName.SetText(worldMaster.name);

                // The badge shows only while the status is exactly open, so any other status hides
                // it, and the master's flags also exclude event, labyrinth and week worlds.
                var isShowNewIcon = world.status == World.WorldStatusType.open && !worldMaster.IsEventWorld && !worldMaster.IsLabyrinthWorld && !worldMaster.IsWeekWorld;
                newIcon.gameObject.SetActive(isShowNewIcon);
            }
        }

        private void setStarsFromStatus(World.WorldStatusType status)
        {
            // Relies on the enum's numeric order: for example a status of hard gives star1 and
            // star2 star_001 and leaves star3 as star_002.
            star1.spriteName = (int)status >= (int)World.WorldStatusType.normal ? "star_001" : "star_002";
            star2.spriteName = (int)status >= (int)World.WorldStatusType.hard ? "star_001" : "star_002";
            star3.spriteName = (int)status >= (int)World.WorldStatusType.expert ? "star_001" : "star_002";
        }

        private void setStarsStatus(bool status)
        {
            star1.gameObject.SetActive(status);
            star2.gameObject.SetActive(status);
            star3.gameObject.SetActive(status);
        }

        public void Lock()
        {
            lockImage.gameObject.SetActive(true);
            lockImage.alpha = 1f;
            infoRoot.SetActive(false);

            worldImageButton.hover = Color.gray;
            worldImageButton.defaultColor = Color.gray;
            worldImageButton.pressed = Color.gray;

            IsLocked = true;
        }

        public void Open()
        {
            // When the tile is already open nothing changes, so the white tint and hidden overlay
            // are applied only on a locked-to-open change.
            if (!IsLocked) return;

            lockImage.alpha = 0f;
            infoRoot.SetActive(true);
            worldImageButton.hover = Color.white;
            worldImageButton.defaultColor =Color.white;
            worldImageButton.pressed = Color.white;

            IsLocked = false;
        }

        public void Click()
        {
            controller.OnClick(this);
        }

        public void HighLight(bool isHighLight)
        {
            worldImage.atlas = isHighLight ? highlightAtlas : normalAtlas;
        }

        public void UnlockGradeAnim()
        {
            // Picks the star for the grade just reached: hard animates star2, expert star3, any
            // other status star1. Reads World, so Init must have received a non-null world first.
            var star = star1;

            if (World.status == World.WorldStatusType.hard)
            {
                star = star2;
            }
            else if (World.status == World.WorldStatusType.expert)
            {
                star = star3;
            }

            Sy.Util.SyAudio.PlaySE("sys_stageclearstar");
            // HOTween.From starts at the given values and tweens back to the current ones, so the
            // star shrinks from ten times its size and unwinds 280 degrees while fading in over
            // 0.8 seconds.
            HOTween.From(star.transform, 0.8f, new TweenParms().Prop("localScale", new Vector3(10, 10, 10)).Prop("localEulerAngles", new Vector3(0, 0, 280)));
            HOTween.From(star, 0.8f, new TweenParms().Prop("alpha", 0));
        }

        public IEnumerator UnlockWorldAnim()
        {
            // Locking first makes IsLocked true so the later Open call takes effect; the overlay
            // is then made invisible while the unlock effect plays.
            Lock();

            lockImage.alpha = 0f;

            xffectLoader.LoadEffect("ui_unlock");
            Sy.Util.SyAudio.PlaySystemSE("sys_unlock");

            yield return new WaitForSeconds(1.5f);

            Open();

            //chapterNoのスライドアニメ
            var posA = chapterNo.transform.localPosition;
            // Each label slides in from 60 units to the left and fades in from transparent white,
            // staggered by 0, 0.2 and 0.5 seconds for chapter, name and badge.
            HOTween.From(chapterNo.transform, 0.5f,
                new TweenParms().Prop("localPosition", new Vector3(posA.x - 60, posA.y, 0)).Ease(EaseType.EaseInOutSine));

            var posB = worldName.transform.localPosition;
            HOTween.From(worldName.transform, 0.5f,
                new TweenParms().Prop("localPosition", new Vector3(posB.x - 60, posB.y, 0)).Ease(EaseType.EaseInOutSine).Delay(0.2f));

            var posC = newIcon.transform.localPosition;
            HOTween.From(newIcon.transform, 0.5f,
                new TweenParms().Prop("localPosition", new Vector3(posC.x - 60, posC.y, 0)).Ease(EaseType.EaseInOutSine).Delay(0.5f));

            HOTween.From(chapterNo, 0.5f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseInOutSine));
            HOTween.From(worldName, 0.5f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseInOutSine).Delay(0.2f));
            HOTween.From(newIcon, 0.5f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseInOutSine).Delay(0.5f));

            yield return new WaitForSeconds(0.3f);

            //タイミングのズレを少しだけ作る
            xffectLoader.transform.localPosition += new Vector3(-180, -40, 0);
            // The loader was shifted by (-180, -40) just before this, so the star blink plays away
            // from the unlock effect's spot; after 1.48 seconds it is moved back by the same
            // amount.
            xffectLoader.LoadEffect("ui_star_blink");
            yield return new WaitForSeconds(1.48f);
            xffectLoader.transform.localPosition += new Vector3(180, 40, 0);
        }
    }
}
