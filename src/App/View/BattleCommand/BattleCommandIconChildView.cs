/*
 * A battle command button showing a skill or an item. UpdateWidget fills the label, icon and frame
 * from a Skill model. A press closes the controller's combo box. A click plays a tap sound and
 * sends this GameObject to the controller through the method named in methodName.
 */
using UnityEngine;
using App.View.Common;
using App.Model;
using App.Model.Master;

namespace App.View.BattleCommand
{
	using Skill = App.Model.Master.Skill;
	/// <summary>
	/// 戦闘コマンド子ビュー
	/// </summary>
	public class BattleCommandIconChildView : ListViewBase
	{
		#region フィールド
		[SerializeField]
		private TextView label;
		[SerializeField]
		private UISprite icon;
		[SerializeField]
		private UISprite frame;

		[SerializeField]
		private string methodName;
		#endregion

		#region フィールド
		private Skill skillData;
		#endregion

		#region 公開メソッド
		/// <summary>
		/// 更新処理
		/// </summary>
		public override void UpdateWidget(ModelBase model)
		{
			if (model != null)
			{
				base.UpdateWidget(model);
			}

			// A model that is not a Skill leaves skillData null, which the skill property then
			// returns, and no widget is changed.
			this.skillData = model as Skill;
			if (this.skillData == null)
			{
				return;
			}

			if ( skillData.isItem )
			{
				// Items show their quantity through the localized UnitNumber format and take atlas
				// and sprite from the item master entry found by the skill id.
				this.label.text = string.Format(Localization.Get("UnitNumber"), skillData.quantity);
				var data = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.ItemCacher, App.Model.Master.Item>.Instance().FindFromSkillID(skillData.id);
				this.icon.atlas = data.GetAtlas();
				this.icon.spriteName = data.resourceId;
			}
			else
			{
				// Skills show M and their MP cost only when it is above zero, and the frame
				// appears only for anima skills.
				this.label.text = skillData.mp > 0 ? string.Format("M {0}", skillData.mp) : string.Empty;
				this.icon.atlas = skillData.GetAtlas();
				this.icon.spriteName = skillData.icon;

				this.frame.gameObject.SetActive(skillData.isAnimaSkill);
			}
		}
		#endregion

		#region UnityMessage

		/// <summary>
		/// Runs on both press and release, since isDown is not checked.
		/// </summary>
		private void OnPress(bool isDown)
		{
			var controller = this.controller as App.Controller.BattleCommand.BattleCommandController;

			controller.CloseComboBox();
		}

        public void OnClick()
		{
			var controller = GetController();
			if (controller!=null)
			{
				Sy.Util.SyAudio.PlaySystemSE("sys_shorttap");
				// Calls the method named by the serialized methodName with this GameObject as
				// argument.
				controller.SendMessage(this.methodName, this.gameObject);
			}
		}

		#endregion

		#region プロパティ

		public Skill skill
		{
			get
			{
				return skillData;
			}
		}

		#endregion
	}
} // namespace
