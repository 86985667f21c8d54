/*
 * One row in a list of synthesized skills. UpdateWidget labels the slot by its 1-based index,
 * writes the skill text and icon, builds a new artifact icon under parentObject and places the
 * text by its height. The previous icon is destroyed first on each update, and again when the row
 * is disabled. The height property gives the list this row's spacing.
 */
using UnityEngine;

namespace App.View.Status
{
    public class EquipmentSynthesizeContainerView : ListViewBase
    {
        private const int SPACE = 4;                // 次のリストとの差
        private const int HEIGHT = 38;              // テキストが一行しか表示されない時、アイコンのtransform
        [SerializeField]
        private App.View.Common.TextView label;
        [SerializeField]
        private App.View.Common.TextView content;
        [SerializeField]
        private UISprite skillIcon;
        [SerializeField]
        private GameObject equipmentIconObject;
        [SerializeField]
        private GameObject parentObject;

        private EquipmentIconView iconView = null;

        private App.Model.Artifact.SynthesizeSkill synthesizeSkill = null;

        /// <summary>
        /// 情報の更新
        /// </summary>
        /// <param name="model"></param>
        public override void UpdateWidget(App.Model.ModelBase model)
        {
            base.UpdateWidget(model);

            if (this.iconView != null &&this.iconView.gameObject != null)
            {
                GameObject.Destroy(this.iconView.gameObject);
            }

            this.synthesizeSkill = model as App.Model.Artifact.SynthesizeSkill;

            // index is 0-based, so the first skill is labelled 1.
            this.label.text = string.Format(Localization.Get("SynthesizeSkillLabel"), this.synthesizeSkill.index + 1);
            // スキルが無い場合表示を変える
            if (this.synthesizeSkill.skill == null)
            {
                this.content.SetTextColor(App.View.Common.TextViewSetting.FontColor.White);
                this.skillIcon.gameObject.SetActive(false);
                this.content.text = string.Format(Localization.Get("SynthesizeSkillNone"), this.synthesizeSkill.index + 1);
            }
            else
            {
                // Activeのスキルは色付きで表示
                if (this.synthesizeSkill.skill.isTypeActive)
                {
                    this.content.SetTextColor(App.View.Common.TextViewSetting.FontColor.Yellow);
                    this.content.text = this.synthesizeSkill.skill.name + "：" + this.synthesizeSkill.skill.description;
                    this.skillIcon.gameObject.SetActive(true);
                    this.skillIcon.atlas = this.synthesizeSkill.skill.GetAtlas();
                    this.skillIcon.spriteName = this.synthesizeSkill.skill.icon;
                }
                else
                {
                    this.content.SetTextColor(App.View.Common.TextViewSetting.FontColor.White);
                    this.skillIcon.gameObject.SetActive(false);
                    this.content.text = this.synthesizeSkill.skill.description;
                }
            }
                 
            // アイコン生成
            CreateDragDropItem();

            this.content.gameObject.SetActive(true);

            this.content.MakePixelPerfect();
            // Text taller than one line sits at y 0; a single line is moved down to -8.
            if (this.content.height > HEIGHT)
            {
                this.content.transform.localPosition = new Vector3(this.content.transform.localPosition.x, 0f);
            }
            else
            {
                this.content.transform.localPosition = new Vector3(this.content.transform.localPosition.x, -8f);
            }

        }

        /// <summary>
        /// ドラッグ＆ドロップ対応の物を生成する
        /// </summary>
        private void CreateDragDropItem()
        {
            // A slot with no skill gets no icon, and iconView keeps its earlier reference.
            if (this.synthesizeSkill.skill == null) { return; }

            // アイコンの生成
            GameObject itemObj = Instantiate(this.equipmentIconObject) as GameObject;
            // The name is List plus the index padded to eleven digits; for example, index 3 gives
            // List00000000003.
            itemObj.name = "List" + this.synthesizeSkill.index.ToString("00000000000");

            itemObj.transform.parent = this.parentObject.transform;

            // Local transform is reset after reparenting so the icon sits at the parent's origin
            // at unit scale.
            itemObj.transform.localPosition = Vector3.zero;
            itemObj.transform.localRotation = Quaternion.identity;
            itemObj.transform.localScale = Vector3.one;

            this.iconView = itemObj.GetComponent<EquipmentIconView>();
            // The level is hidden before the update, so UpdateWidget keeps it hidden; the lock
            // mark is hidden afterwards because UpdateWidget sets it from the artifact.
            this.iconView.ShowLevel = false;
            this.iconView.UpdateWidget(this.synthesizeSkill.artifact);
            this.iconView.lockTexture.gameObject.SetActive(false);
            this.iconView.CanEquip = true;
        }

        public int height
        {
            get
            {
                // Example: content 60 high gives 64, and single-line content under 38 gives 42.
                return Mathf.Max(this.content.height, HEIGHT) + SPACE;
            }
        }

        public EquipmentIconView equipmentIcon
        {
            get
            {
                return this.iconView;
            }
        }

        public int index
        {
            get
            {
                return this.synthesizeSkill.index;
            }
        }

        /// <summary>
        /// 無効時に破棄する
        /// </summary>
        void OnDisable()
        {
            // Destroying the icon on disable means a row that is shown again has no icon until its
            // next UpdateWidget.
            if (this.iconView != null && this.iconView.gameObject != null)
            {
                GameObject.Destroy(this.iconView.gameObject);
            }
        }
    }
}
