/*
 * An equipment slot that accepts dragged icons. It holds a normal artifact and a separate dress
 * artifact, each with the drag item shown for it, and keeps the centre name and level text and a
 * stealth button in step with them. SetArtifact and SetDress change what the slot holds and send a
 * replaced icon back to its list through BackToParent. While a dress is set the equipment icon is
 * hidden, and it reappears when the dress is removed. ComparePosition, CanDualWeapon and the
 * static GetEquipPosition decide where an artifact may go, and the collider methods resize the hit
 * box and change its widget depth.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Status
{
    /// <summary>
    /// ドラッグ＆ドロップを設定したコンポーネント
    /// </summary>
    /// <remarks>
    /// 装備ページで設定をするだけであり、IArtifactControllerのControllerは基本使わない
    /// 装備ページ(IArtifactController)と、装備ダイアログ(IDragDropListener, IDropStatusListener)の作りからBaseControllerは作成しない
    /// </remarks>
    public class EquipmentDragDropContainer : App.NGUI.NGUIUIDragDropContainer
    {
        /// <summary>
        /// Widget depths for the collider methods: RestoreCollider uses the default,
        /// FullScreenCollider raises the slot above it, and ForegroundCollider raises it further.
        /// </summary>
        public const int DEFAULT_DEPTH = -1;
        public const int FULLSCREEN_DEPTH = 1;
        public const int FOREGROUND_DEPTH = 2;

        public App.View.Common.SpriteView icon;
        public App.View.Common.SpriteView effect;
        public App.View.Common.SpriteView mask;
        public App.View.Common.TextView artifactName;
        public App.View.Common.TextView artifactLevel;
        public App.View.Common.TextView transcendLevel;
        public App.View.Common.TextView label;

        /// <summary>
        /// The last artifact given to SetArtifact; GetArtifact reports it only while an equipment
        /// icon is held.
        /// </summary>
        private App.Model.Artifact.Artifact artifact = null;
        /// <summary>
        /// Set by SetDress or SetDressArtifact and reported by GetArtifact(true) whether or not a
        /// dress icon is tracked.
        /// </summary>
        private App.Model.Artifact.Artifact dressArtifact = null;

        /// <summary>
        /// The drag items currently shown for the equipment and for the dress; these are what
        /// BackToParent sends home when the slot's contents change.
        /// </summary>
        private App.NGUI.NGUIUIDragDropItem currentEquipmentIcon = null;
        private App.NGUI.NGUIUIDragDropItem currentDressIcon = null;

        /// <summary>
        /// Slot position; ComparePosition tests artifacts against its name by prefix, and
        /// GetEquipPosition searches slots by it.
        /// </summary>
        public App.Model.Master.Artifact.Position position = App.Model.Master.Artifact.Position.mainweapon;

        private bool enable_ = true;
        /// <summary>
        /// Disabling turns off this component and any box collider and fades the mask in from zero
        /// alpha over half a second; enabling hides the mask, turns the collider back on and resets
        /// its depth, size and centre through RestoreCollider.
        /// </summary>
        public bool Enable
        {
            get { return enable_; }
            set
            {
                enable_ = value;
                this.enabled = value;
                this.mask.gameObject.SetActive(!enable_);
                if (this.mask.gameObject.activeSelf == true)
                {
                    Holoville.HOTween.HOTween.From(this.mask, 0.5f, new Holoville.HOTween.TweenParms().Prop("alpha", 0, false).Ease(Holoville.HOTween.EaseType.EaseOutCubic));
                }
                BoxCollider boxCollider = this.GetComponent<BoxCollider>();
                if (boxCollider != null)
                {
                    boxCollider.enabled = enable_;
                    if (enable_ == true)
                    {
                        this.RestoreCollider();
                    }
                }
            }
        }
        //--変数宣言-終了--

        // 初回のみ初期化
        public override void Awake()
        {
            // Effect and mask start hidden, and SetArtifact(null) puts the no-artifact text and a
            // disabled stealth button in place before the base class runs.
            effect.gameObject.SetActive(false);
            mask.gameObject.SetActive(false);

            SetArtifact(null);

            base.Awake();
        }

        /// <summary>
        /// 装備をセットする
        /// </summary>
        /// <param name="artifact"></param>
        public void SetArtifact(App.Model.Artifact.Artifact artifact, bool backToParent = true)
        {
            // SetDress hides the equipment icon while a dress is worn, so setting equipment first
            // brings that icon back into view.
            if (this.currentEquipmentIcon != null)
            {
                this.currentEquipmentIcon.gameObject.SetActive(true);
            }

            // 中央のアイコンの情報更新
            SetArtifactInfo(artifact);
            
            // ステルス設定ボタンの初期化
            InitStealthButton(artifact);

            // 装備アイコン
            if (artifact == null)
            {
                // When the slot is cleared, the old icon returns to its list unless the caller
                // passes false, and the slot forgets it either way.
                if (this.currentEquipmentIcon != null)
                {
                    if (backToParent == true)
                    {
                        BackToParent(this.currentEquipmentIcon);
                    }
                }
                this.currentEquipmentIcon = null;
            }
            else
            {
                // Only a different artifact id sends the old icon back; setting the same artifact
                // again leaves it in place.
                App.Model.Artifact.Artifact currentArtifact = GetArtifact();
                if (currentArtifact != null)
                {
                    if (currentArtifact.artifactId != artifact.artifactId)
                    {
                        if (backToParent == true)
                        {
                            BackToParent(this.currentEquipmentIcon);
                        }
                    }
                }
                // The icon used is the first drag item found among this slot's children, so the
                // dropped item is expected to be parented here already; if none is found, the icon
                // update is skipped.
                this.currentEquipmentIcon = this.gameObject.GetComponentInChildren<App.NGUI.NGUIUIDragDropItem>();
                IconUpdate(currentEquipmentIcon, artifact);
            }
            this.artifact = artifact;
        }

        /// <summary>
        /// 着せ替えをセットする
        /// </summary>
        /// <param name="icon"></param>
        public void SetDress(EquipmentIconView icon, bool backToParent = true)
        {
            // Setting or removing a dress always disables the stealth button.
            InitStealthButton(null);
            App.Model.Artifact.Artifact artifact = null;

            // Removing the dress sends its icon home, forgets the dress, and shows the equipment
            // icon again with its cover on; the equipment artifact then drives the centre text.
            if (icon == null)
            {
                if (this.dressArtifact != null)
                {
                    if (backToParent == true)
                    {
                        var controller = GetComponentInParent<App.Controller.Status.EquipmentDialogController>();
                        // 装備品セットされていない場合はセット
                        // カーソル表示前に着せ替えを外した場合の対応
                        if(this.currentDressIcon == null && controller != null)
                        {
                            // The dialog controller builds the missing dress icon here so that
                            // BackToParent has an item to return.
                            this.currentDressIcon = controller.CreateDragDropItem(this.dressArtifact, this, 1);
                            controller.CanShow(this.dressArtifact, this.currentDressIcon.gameObject);
                        }
                        
                        BackToParent(this.currentDressIcon);
                    }
                }
                this.currentDressIcon = null;
                this.dressArtifact = null;
                
                if (this.currentEquipmentIcon != null)
                {
                    this.currentEquipmentIcon.gameObject.SetActive(true);
                    this.currentEquipmentIcon.GetComponent<EquipmentIconView>().CanEquip = false;
                    artifact = GetArtifact();
                }
            }
            else
            {
                // The dress artifact is the model of the dropped icon view.
                artifact = icon.model as App.Model.Artifact.Artifact;

                // The comparison is against the current dress, not the equipment, so only a
                // different dress icon is sent back.
                App.Model.Artifact.Artifact currentArtifact = GetArtifact(true);
                if (currentArtifact != null)
                {
                    if (currentArtifact.artifactId != artifact.artifactId)
                    {
                        if (backToParent == true && this.currentDressIcon != null)
                        {
                            BackToParent(this.currentDressIcon);
                        }
                    }
                }
                this.dressArtifact = artifact;

                // This first write uses equipment colours; the call at the end of the method
                // rewrites the text in dress mode and sets the final colours.
                SetArtifactInfo(artifact, false);

                // While a dress is worn the equipment icon stays hidden until SetArtifact runs or
                // the dress is removed.
                if (this.currentEquipmentIcon != null)
                {
                    this.currentEquipmentIcon.gameObject.SetActive(false);
                }
                this.currentDressIcon = icon.GetComponentInChildren<App.NGUI.NGUIUIDragDropItem>();
                IconUpdate(currentDressIcon, artifact);
            }
            // Runs in both branches. After a removal, artifact is the equipment artifact or null,
            // so the centre shows the equipment or the no-artifact text.
            SetArtifactInfo(artifact, true);
        }

        /// <summary>
        /// Sets only the dress field. No icon moves and no text or stealth button changes, but
        /// GetArtifact(true) and later text colours follow the new value.
        /// </summary>
        public void SetDressArtifact(App.Model.Artifact.Artifact artifact)
        {
            this.dressArtifact = artifact;
        }

        /// <summary>
        /// 中央のアイコンの情報更新
        /// </summary>
        /// <param name="artifact"></param>
        /// <param name="isSetDress"></param>
        private void SetArtifactInfo(App.Model.Artifact.Artifact artifact, bool isSetDress = false)
        {
            // Empty slot: the text reads dark blue when no dress is set either, and gray when a
            // dress is set.
            if (artifact == null)
            {
                this.artifactName.gameObject.SetActive(true);
                this.artifactLevel.gameObject.SetActive(false);
                this.transcendLevel.gameObject.SetActive(false);
                var fontColor = this.GetArtifact(true) == null ? Common.TextViewSetting.FontColor.DarkBlue : Common.TextViewSetting.FontColor.Gray;
                this.artifactName.SetTextColor(fontColor);
                this.artifactName.text = Localization.Get("NoArtifact");
            }
            else
            {
                this.artifactName.gameObject.SetActive(true);
                this.artifactLevel.gameObject.SetActive(true);
                // The transcend label is shown only when the artifact has non-empty transcend
                // text.
                this.transcendLevel.gameObject.SetActive(!string.IsNullOrEmpty(artifact.transcendLabel));
                // A set dress always gives lemon chiffon. Otherwise a dress-mode call gives dark
                // blue and an equipment call gives white.
                var fontColor = isSetDress == true ? Common.TextViewSetting.FontColor.DarkBlue : Common.TextViewSetting.FontColor.White;
                if (this.GetArtifact(true) != null)
                {
                    fontColor = App.View.Common.TextViewSetting.FontColor.LemonChiffon;
                }
                
                this.artifactName.SetTextColor(fontColor);
                // The artifact name is picked for the own user's avatar gender.
                this.artifactName.text = artifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender);
                this.artifactLevel.SetTextColor(fontColor);
                this.artifactLevel.text = artifact.levelLabel;
                this.transcendLevel.text = artifact.transcendLabel;
            }
        }

        /// <summary>
        /// ステルスボタンの初期化
        /// </summary>
        /// <param name="artifact"></param>
        private void InitStealthButton(App.Model.Artifact.Artifact artifact)
        {
            // The button is found by child name; without a StealthButton child nothing changes.
            // With an artifact the button is enabled, with a gray label if stealth is already on
            // and white otherwise; with none it is disabled and dark gray.
            Transform stealthButton = this.transform.Find("StealthButton");
            if (stealthButton != null)
            {
                if (artifact != null)
                {
                    stealthButton.GetComponent<App.View.Common.Button.ButtonBase>().buttonEnabled = true;

                    var fontColor = artifact.stealth == true ? Common.TextViewSetting.FontColor.Gray : Common.TextViewSetting.FontColor.White;
                    stealthButton.GetComponentInChildren<Common.TextView>().SetTextColor(fontColor);
                }
                else
                {
                    stealthButton.GetComponent<App.View.Common.Button.ButtonBase>().buttonEnabled = false;
                    stealthButton.GetComponentInChildren<Common.TextView>().SetTextColor(Common.TextViewSetting.FontColor.DarkGray);
                }
            }
        }

        /// <summary>
        /// アイコンの更新
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="artifact"></param>
        private void IconUpdate(App.NGUI.NGUIUIDragDropItem icon, App.Model.Artifact.Artifact artifact)
        {
            // A null icon is ignored, so a slot with no drag item among its children just gets no
            // icon refresh.
            if (icon != null)
            {
                var equipIcon = icon.GetComponent<App.View.Status.EquipmentIconView>();
                equipIcon.UpdateWidget(artifact);
            }
        }

        /// <summary>
        /// Before the icon goes back to its list it is set to show its level and to have no cover.
        /// </summary>
        private void BackToParent(App.NGUI.NGUIUIDragDropItem icon)
        {
            var equipIcon = icon.GetComponent<App.View.Status.EquipmentIconView>();
            equipIcon.ShowLevel = true;
            equipIcon.CanEquip = true;
            
            icon.BackToParent(icon.parent, this, true);
        }

        /// <summary>
        /// 装備品取得
        /// </summary>
        /// <returns></returns>
        public App.Model.Artifact.Artifact GetArtifact(bool isDress = false)
        {
            // Equipment counts as held only while its icon is held, so clearing the icon empties
            // the slot for callers; the dress is returned as stored.
            if (isDress == true)
            {
                return this.dressArtifact;
            }
            return this.currentEquipmentIcon == null ? null : this.artifact;
        }

        /// <summary>
        /// ポジション設定
        /// </summary>
        /// <param name="position"></param>
        public void SetPosition(App.Model.Master.Artifact.Position position)
        {
            // The position is stored even when no sprite view is assigned; only the sprite update
            // is skipped.
            this.position = position;

            if (this.icon == null) { return; }

            this.icon.spriteName = App.Model.Master.Artifact.GetArtifactPositionSpriteName(position);
        }

        /// <summary>
        /// フルスクリーン設定
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void FullScreenCollider(int width, int height)
        {
            // Sizes the box to width by height and raises its depth. The centre is the negated sum
            // of the parent's local position and that of the nearest UIWidget from the parent
            // upward, with the icon height taken off y first. Example: parent at (100, 50), widget
            // at (0, 0) and icon height 40 give centre (-100, -10).
            var boxCollider = this.gameObject.GetComponent<BoxCollider>();
            var widget = this.gameObject.GetComponent<UIWidget>();
            widget.depth = FULLSCREEN_DEPTH;
            boxCollider.size = new Vector3((float)width, (float)height, 0f);
            var parentPosition = this.transform.parent.GetComponentInParent<UIWidget>().transform;  
            boxCollider.center = new Vector3(((parentPosition.localPosition.x + this.transform.parent.localPosition.x) * -1), ((parentPosition.localPosition.y + this.transform.parent.localPosition.y - this.icon.height) * -1), 0f);
        }

        /// <summary>
        /// 前面化
        /// </summary>
        public void ForegroundCollider()
        {
            // Only the depth changes; the collider's size and centre stay as they are.
            var widget = this.gameObject.GetComponent<UIWidget>();
            widget.depth = FOREGROUND_DEPTH;
        }

        /// <summary>
        /// 元に戻す
        /// </summary>
        public void RestoreCollider()
        {
            // Example: a 100 by 80 widget with boxColliderScale 1.2 gets a 120 by 96 box centred
            // on the slot.
            var boxCollider = this.gameObject.GetComponent<BoxCollider>();
            var widget = this.gameObject.GetComponent<UIWidget>();
            widget.depth = DEFAULT_DEPTH;
            boxCollider.center = Vector3.zero;
            boxCollider.size = new Vector3(widget.width * this.boxColliderScale, widget.height * this.boxColliderScale, 0f);
        }

        public App.NGUI.NGUIUIDragDropItem GetCurrentEquipmentIcon(bool isDress = false)
        {
            // Either icon may be null.
            return isDress == true ? this.currentDressIcon : this.currentEquipmentIcon;
        }

        /// <summary>
        /// An icon still under this slot that it holds as neither its equipment nor its dress.
        /// </summary>
        public App.NGUI.NGUIUIDragDropItem GetReservedEquipmentIcon(bool isDress = false)
        {
            // Inactive children are searched too. The first item that is neither current icon is
            // returned, or null if there is none; if both current icons are null, any child
            // qualifies.
            foreach (var item in this.GetComponentsInChildren<App.NGUI.NGUIUIDragDropItem>(true))
            {
                if (item != GetCurrentEquipmentIcon(isDress) && item != GetCurrentEquipmentIcon(!isDress))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Hides the icons shown in this slot, for a mode in which it holds nothing; the slot keeps
        /// its equipment and dress.
        /// </summary>
        public void RemoveIcon()
        {
            // Without the includeInactive flag only active items are found, and the icon
            // references are kept.
            foreach (var item in this.GetComponentsInChildren<App.NGUI.NGUIUIDragDropItem>())
            {
                item.gameObject.SetActive(false);
            }
        }

        public bool ComparePosition(App.Model.Master.Artifact artifact, bool isDress = false)
        {
            /* 武器の種類が違っても、ペアならつけられるバグがあるので以下を追加
             * 通常のポジション指定だと大剣で短剣がつけられてしまう。
             * 大剣をつけていて、副武器のポジションと大剣（武器のポジションはmainweapon）の場合
             * 親オブジェクトのタイプと合っているかどうか調べようとしている
             */
            if (artifact.position == App.Model.Master.Artifact.Position.mainweapon ||
                artifact.position == App.Model.Master.Artifact.Position.subweapon)
            {
                // A weapon dropped as a dress needs equipment already in the slot with the same
                // weapon type; otherwise it is refused.
                if (isDress == true)
                {
                    // 武器タイプが違ったら装着不可
                    if (GetArtifact() == null)
                    {
                        return false;
                    }
                    else if (GetArtifact().Master.type != artifact.type)
                    {
                        return false;
                    }
                }
            }

            // Dual weapons are checked first because their mainweapon position would fail the name
            // test in a subweapon slot.
            if (CanDualWeapon(artifact) == true)
            {
                return true;
            }
            // Otherwise the slot's position name must start with the artifact's position name. For
            // example, ring matches a ring_1 slot, while mainweapon only matches a slot whose name
            // begins with mainweapon.
            return position.ToString().StartsWith(artifact.position.ToString());
        }

        /// <summary>
        /// ComparePosition consults this before its prefix test.
        /// </summary>
        public bool CanDualWeapon(App.Model.Master.Artifact artifact)
        {
            //双剣装備が可能で、片手持ちの双剣なら武器2枠目に付けることができる。
            return Global.UserService.OwnUser.CanEquipDualWeapon() &&
                position == App.Model.Master.Artifact.Position.subweapon &&
                artifact.position == App.Model.Master.Artifact.Position.mainweapon &&
                !artifact.IsInBothHands &&
                artifact.isDual;
        }

        public static EquipmentDragDropContainer GetEquipPosition(App.Model.Master.Artifact artifact, System.Collections.Generic.List<EquipmentDragDropContainer> containers)
        {
            // Chooses a slot for an artifact without a drop target; List.Find returns null when no
            // slot has the wanted position.
            switch (artifact.position)
            {
                //指輪の場合は1枠目に装着する。
                case App.Model.Master.Artifact.Position.ring:
                    {
                        var position2 = App.Model.Master.Artifact.Position.ring_1;
                        return containers.Find(a => a.position == position2);
                    }
                //腕輪の場合は1枠目に装着する。
                case App.Model.Master.Artifact.Position.bracelet:
                    {
                        var position3 = App.Model.Master.Artifact.Position.bracelet_1;
                        return containers.Find(a => a.position == position3);
                    }
                //アニマは空いている方に付与する。どちらも埋まっていれば1枠目
                case App.Model.Master.Artifact.Position.anima:
                    {
                        var position1List = new List<App.Model.Master.Artifact.Position>() {
                                App.Model.Master.Artifact.Position.anima_1,
                                App.Model.Master.Artifact.Position.anima_2,
                            };
                        // Emptiness is judged by GetArtifact, so a slot whose equipment icon is
                        // gone counts as empty.
                        var container1 = containers.Find(a => a.position == position1List[0]);
                        if (container1.GetArtifact() == null)
                        {
                            return container1;
                        }
                        var container2 = containers.Find(a => a.position == position1List[1]);
                        if (container2.GetArtifact() == null)
                        {
                            return container2;
                        }
                        return container1;
                    }
                default:
                    return containers.Find(a => a.position == artifact.position);
            };
        }
    }
}
