/*
 * Shows one artifact as an icon. UpdateWidget fills the sprite, rarity marks, border light, level
 * and transcend labels, lock mark and dye notice, then sends InitIcon to the controller. ShowLevel
 * and CanEquip can be set before or after an update: ShowLevel rereads the stored artifact, and
 * CanEquip toggles a cover sprite. Clicks reach the controller as OnClickIcon, and the dye methods
 * compare the artifact's colours with the master defaults.
 */
using UnityEngine;

namespace App.View.Status
{
    /// <summary>
    /// 装備品のアイコンの表示クラス
    /// </summary>
    public class EquipmentIconView : ListViewBase
    {
        [SerializeField]
        private UISprite icon;
        [SerializeField]
        private GameObject rarityObject;
        [SerializeField]
        private UISprite light;
        [SerializeField]
        private GameObject[] raritySlides;
        [SerializeField]
        private Color[] colors;
        [SerializeField]
        private Color[] lightColors;
        [SerializeField]
        private UISprite background;
        [SerializeField]
        private App.View.Common.TextView level;
        [SerializeField]
        private GameObject transcendLevel;
        [SerializeField]
        private App.View.Common.SpriteView coverTexture;

        [SerializeField]
        public bool clickEnabled = true;
        [SerializeField]
        public App.View.Common.SpriteView checkTexture;
        [SerializeField]
        public App.View.Common.SpriteView lockTexture;
        [SerializeField]
        public App.View.Common.SpriteView equipTexture;
        [SerializeField]
        private UISprite staindNoticeIcon;
        [SerializeField]
        private UISprite[] staindSlotIcons;

        /// <summary>
        /// UpdateWidget reapplies this stored flag so a new artifact keeps the last requested level
        /// visibility.
        /// </summary>
        private bool showLevel_ = false;
        public bool ShowLevel
        {
            get { return this.showLevel_; }
            set
            {
                this.showLevel_ = value;
                if (this.level != null)
                {
                    this.level.gameObject.SetActive(value);
                    this.level.text = this.artifact == null ? string.Empty : this.artifact.levelLabel;
                    // The transcend badge follows the level label, but only when a level view
                    // exists.
                    ShowTranscendLevel = value;
                }
            }
        }

        public bool ShowTranscendLevel
        {
            set
            {
                if(transcendLevel == null) { return; }
                // Only an artifact with non-empty transcend text shows the badge; otherwise it
                // stays hidden even when value is true. Its text is read from a child named Label.
                if (this.artifact != null && string.IsNullOrEmpty(this.artifact.transcendLabel) == false)
                {
                    transcendLevel.SetActive(value);
                    var transcendLevelText = transcendLevel.transform.Find("Label").GetComponent<App.View.Common.TextView>();
                    transcendLevelText.text = this.artifact.transcendLabel;

                }
                else
                {
                    transcendLevel.SetActive(false);
                }
            }
        }


        private UISprite[] rarityList;

        private App.Model.Artifact.Artifact artifact = null;

        /// <summary>
        /// Dark translucent colour for rarity marks the artifact can still evolve into.
        /// </summary>
        private UnityEngine.Color32 rarityBackgroundColor = new UnityEngine.Color32(20, 20, 20, 200);

        private bool canEquip_ = true;
        /// <summary>
        /// False shows the cover sprite over the icon; the flag is stored even when there is no
        /// cover.
        /// </summary>
        public bool CanEquip
        {
            get
            {
                return this.canEquip_;
            }
            set
            {
                this.canEquip_ = value;
                if (this.coverTexture != null)
                {
                    this.coverTexture.gameObject.SetActive(!this.canEquip_);
                }
            }
        }

        //ボーダーの色
        public Color GetColor()
        {
            return light.color;
        }

        // 初回のみ初期化
        public override void Awake()
        {
            base.Awake();
            // Resets the background tint and the first rarity slide to a fixed gray line, collects
            // every rarity sprite for UpdateWidget, and falls back to a child named CoverTexture
            // when no cover is assigned.
            this.background.color = new Color32(190, 190, 190, 255);
            rarityList = this.rarityObject.GetComponentsInChildren<UISprite>();
            UISprite uiSprite = this.raritySlides[0].GetComponent<UISprite>();
            uiSprite.spriteName = "rank_4_line";
            uiSprite.color = new Color32(128, 128, 128, 255);

            if (this.level != null)
            {
                this.level.text = string.Empty;
            }

            if (this.coverTexture == null && this.transform.FindChild("CoverTexture") != null)
            {
                this.coverTexture = this.transform.FindChild("CoverTexture").GetComponent<App.View.Common.SpriteView>();
            }
        }

        /// <summary>
        /// 情報の更新
        /// </summary>
        /// <param name="model"></param>
        public override void UpdateWidget(App.Model.ModelBase model)
        {
            if (model == null) { return; } // 円滑に遷移させるため、nullであれば処理を抜ける
            // The object stays inactive while it is rebuilt and is activated again at the end of
            // the method.
            this.gameObject.SetActive(false);
            base.UpdateWidget(model);
            if (this.checkTexture != null) { this.checkTexture.gameObject.SetActive(false); }
            if (this.equipTexture != null) { this.equipTexture.gameObject.SetActive(false); }
            this.artifact = model as App.Model.Artifact.Artifact;
            // Reapplies the stored level flag so the level and transcend labels match the new
            // artifact.
            this.ShowLevel = this.showLevel_;
            foreach (var gameObject in this.raritySlides)
            {
                gameObject.SetActive(false);
            }
            // Rarity is 1-based: rarity 3 selects the third slide and the third light colour.
            this.raritySlides[this.artifact.Master.rarity - 1].SetActive(true);
            this.light.color = this.lightColors[this.artifact.Master.rarity - 1];
            
            if (this.transform.Find("BackLight") != null) {
              this.transform.Find("BackLight").gameObject.SetActive(false);
            }

            int defaultMaxRarity = this.artifact.Master.MaxEvolveRarity;
            // Marks below the rarity get that rarity's colour, marks below the maximum evolve
            // rarity get the dark background, and the rest are hidden. Example: rarity 2, maximum
            // 4 and five marks give two coloured, two dark and one hidden.
            for (int i = 0; i < rarityList.Length; i++)
            {
                UISprite rank = rarityList[i];
                if (i < this.artifact.Master.rarity)
                {
                    rank.gameObject.SetActive(true);
                    rank.color = this.colors[this.artifact.Master.rarity - 1];      // 実際の進化段階

                }
                else if (i < defaultMaxRarity)
                {
                    rank.gameObject.SetActive(true);
                    rank.color = rarityBackgroundColor;                             // ベースの背景
                }
                else
                {
                    rank.gameObject.SetActive(false);                               // 空き
                }
            }
            


            //アイコンを性別依存で取る様に
            var gender = this.artifact.GetGender();
            // A zero gender from the artifact falls back to the own avatar's gender before the
            // icon name and atlas are chosen.
            if (gender == 0) { gender = Global.UserService.OwnUser.avatar.gender; }
            string iconName = this.artifact.Master.GetIconName(gender);
            this.icon.atlas = this.artifact.Master.GetAtlas(iconName);
            this.icon.spriteName = iconName;
            // The controller may adjust the icon here; a controller without InitIcon causes no
            // error.
            GetController().SendMessage("InitIcon", this, SendMessageOptions.DontRequireReceiver);
            
            //染色判定　食い違っている場合にアラートを表示
            if (this.staindSlotIcons.Length > 0) {
                // Per-slot dye icons start hidden; only ShowStainSlotIcons turns them on.
                foreach (var slot in this.staindSlotIcons) {
                    slot.gameObject.SetActive(false);
                }
            }
            // 色の通知アイコンが指定されていない場合は処理を行わない
            if (staindNoticeIcon != null)
            {
                this.ShowStainNoticeIcon();
            }
            
            if (this.lockTexture != null)
            {
                this.lockTexture.gameObject.SetActive(this.artifact.isLock);
            }
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// 染色通知アイコンの表示非表示
        /// </summary>
        public void ShowStainNoticeIcon()
        {
            // 色の通知アイコンが指定されていない場合は処理を行わない
            if (staindNoticeIcon == null) { return; }

            bool showNoticeIcon = false;
            // With no colour list this returns before touching the notice, so the notice keeps its
            // earlier state.
            if (this.artifact.color == null) { return; }
            for (var i = 0; i < this.artifact.color.Count; ++i)
            {
                // The code is looked up among cached colorant items, and codes not found there
                // never turn the notice on.
                var colorItem = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ItemCacher, App.Model.Master.Item>.Instance().FindFromType(App.Model.Master.Item.Type.colorant).Find(a => a.color_code == this.artifact.color[i]);
                if (colorItem != null)
                {
                    // Any colour slot with a known colorant that differs from the default shows
                    // the icon.
                    showNoticeIcon = showNoticeIcon || colorItem.color_code != this.artifact.Master.color[i];
                }
            }
            staindNoticeIcon.gameObject.SetActive(showNoticeIcon);
        }

        /// <summary>
        /// 染色スロットアイコンの表示
        /// </summary>
        public void ShowStainSlotIcons()
        {
            // 色の通知アイコンが指定されていない場合は処理を行わない
            if (staindNoticeIcon == null) { return; }

            // Replaces the notice with per-slot icons. Each slot whose colour is a known colorant
            // different from the master default shows that colorant's sprite; the other slots are
            // hidden.
            this.staindNoticeIcon.gameObject.SetActive(false);
            for (var i = 0; i < this.artifact.color.Count; ++i)
            {
                var colorItem = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ItemCacher, App.Model.Master.Item>.Instance().FindFromType(App.Model.Master.Item.Type.colorant).Find(a => a.color_code == this.artifact.color[i]&& a.color_code != this.artifact.Master.color[i] );
                if (colorItem != null)
                {
                    this.staindSlotIcons[i].spriteName = colorItem.resourceId;
                }
                this.staindSlotIcons[i].gameObject.SetActive(colorItem == null ? false : true);
            }
        }

        public void OnClick()
        {
            // Ignored when clicks are disabled or before any model is set; otherwise a tap sound
            // plays and the controller gets OnClickIcon.
            if (this.clickEnabled == false) { return; }
            if (this.model == null) { return; }
            Sy.Util.SyAudio.PlaySystemSE("sys_shorttap");
            GetController().SendMessage("OnClickIcon", this, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// 装備品を返却する
        /// </summary>
        /// <returns></returns>
        public App.Model.Artifact.Artifact GetArtifact()
        {
            return this.artifact;
        }
    }
}
