/*
 * List row for a player in the tips member list, filling name, comment, job and level text, total
 * power and avatar icon from a UserStatus.
 */
using UnityEngine;
using Sy.Util;
using App.Util;
using App.Model;
using App.Model.Master;
using App.Model.Users;
using App.View.Common;
using App.Controller;

namespace App.View.Tips
{
    public class TipsMemberListView : ListViewBase {

        [SerializeField]
        private AvatarIconView avatarIcon;

        /// <summary>
        /// プレイヤー名
        /// </summary>
        [SerializeField]
        private TextView txtPlayerName;

        /// <summary>
        /// コメント
        /// </summary>
        [SerializeField]
        private TextView comment;

        /// <summary>
        /// レベルとジョブ
        /// </summary>
        [SerializeField]
        private TextView jobLevel;

        /// <summary>
        /// 総合力
        /// </summary>
        [SerializeField]
        private TextView totalPower;

        /// <summary>
        /// 更新
        /// </summary>
        public override void UpdateWidget(ModelBase model)
        {
            // A null model keeps the previously stored model, so the row is redrawn from the last
            // user it showed.
            if (model != null)
            {
                base.UpdateWidget(model);
            }

            var data = this.model as UserStatus;

            txtPlayerName.text = data.nickname;
            comment.text = data.comment;

            var job = data.CurrentJob;

            // The localized TipsJobLevel format receives the job's short name, the current job's
            // level and the value of GetLevelSum, in that order.
            jobLevel.text = string.Format(Localization.Get("TipsJobLevel"), job.Master.shortName, job.level, data.GetLevelSum());

            totalPower.text = job.totalPower.ToString();

            avatarIcon.UpdateWidget(data.avatar);
        }
    }
}
