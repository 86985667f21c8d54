/*
 * Shows a job's short name in its model color, reusing the previously bound model when it gets a
 * null model.
 */
using UnityEngine;

using App.Util;
using App.Service;
using App.Model;
using App.Model.Master;
using App.View;
using App.Controller;

using App.View.Common;
using App.Controller.Job;

using BattleServer.Shared.Logic;

public class JobShortNameView : ListViewBase
{
	[SerializeField] private TextView name;
	
    public override void UpdateWidget(ModelBase model)
    {
        if (model != null)
            base.UpdateWidget(model);

		JobShortNameModel nameModel = this.model as JobShortNameModel;
		
		this.name.text = nameModel.name;
		this.name.SetTextColor(nameModel.color);
	}
}
