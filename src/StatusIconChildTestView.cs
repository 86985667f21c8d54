/*
 * Pairs a model holding one status type with a list item view that shows that type's name on its
 * label.
 */
using UnityEngine;
using App;
using App.Controller;
using static App.Global;
using App.Model;
using App.Service;
using BattleServer.Shared.Model;
using App.Model.Users;
using App.Util;
using App.View.Battle;
using BattleServer.Shared.Message;


/// <summary>
/// PlayerStatusTest publishes one of these models per status type under "statusIcons".
/// </summary>
public class StatusIconChildModel : ModelBase
{
	public BattleServer.Shared.Model.StatusType statusType;
	public StatusIconChildModel(BattleServer.Shared.Model.StatusType statusType)
	{
		this.statusType = statusType;
	}
}
public class StatusIconChildTestView : App.View.ListViewBase
{
	[SerializeField]
	private UILabel label;
	[SerializeField]
	private GameObject[] icons;

    public override void UpdateWidget(ModelBase model)
    {
        base.UpdateWidget(model);
		// The cast gives null for any other model type, so the label line expects a
		// StatusIconChildModel.
		var item = model as StatusIconChildModel;

		this.label.text = item.statusType.ToString();

		for(int i = 0;i < icons.Length; i++)
		{
			var icon = icons[i];
			var iconScript = icon.GetComponent<StatusIconView>();
		}
    }
}
