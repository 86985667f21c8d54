/*
 * One entry in the gacha result list. It hands the won BonusContent to a BonusContentView and
 * copies that view's name and rarity colour into its own label and line. When tapped, it looks up
 * the artifact master by the content's id and asks the GachaResultDialogController to show the
 * confirmation with it.
 */
using UnityEngine;
using App.Controller.Gacha;
using App.Model;
using App.Model.Artifact;
using App.Model.Master;
using App.View.Common;
using BattleServer.Shared.Logic;

namespace App.View.Gacha
{
    /// <summary>
    /// ガチャ結果の合計枚数を表示するビュー.
    /// </summary>
    public class GachaResultChildView : ListViewBase
    {
        /// <summary>
        /// ガチャ当選物表示領域ビュー
        /// </summary>
        [SerializeField]
        private BonusContentView bonusContent = null;

        /// <summary>
        /// 装備名
        /// </summary>
        [SerializeField]
        private App.View.Common.TextView name = null;

        /// <summary>
        /// レア度カラー表示用ライン
        /// </summary>
        [SerializeField]
        private UISprite line = null;

        /// <summary>
        /// ガチャ当選物これらをタップして詳細を表示するのに使用
        /// </summary>
        private BonusContent _content = null;

        public override void UpdateWidget (ModelBase model)
        {
            base.UpdateWidget (model);

            this._content = model as BonusContent;
            this.bonusContent.content = this._content;

            // Name and line colour are read back from bonusContent after its content is set, so
            // they reflect what that view resolved.
            this.name.text = this.bonusContent.bonusContentName;
            this.line.color = this.bonusContent.GetEquipmentIcon().GetColor ();
        }

        /// <summary>
        /// ガチャ当選物詳細を表示するアイテムを取得する
        /// </summary>
        public BonusContent content
        {
            get { return this._content; }
        }

        private void OnClick()
        {
            // The controller is cast to GachaResultDialogController, so this view is expected to
            // live inside that dialog.
            GachaResultDialogController controller = GetController () as GachaResultDialogController;
            var master = MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID( this.content.id );
            // Request arguments alternate key and value: "artifact" with the master record, then
            // "gender" with the player's avatar gender.
            var request = App.Controller.ControllerRequest.Create (new object[]{ "artifact", master, "gender", Global.UserService.OwnUser.avatar.gender });
            controller.GachaResultConfirm (request);
        }
    }
}
