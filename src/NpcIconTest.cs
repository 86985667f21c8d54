/*
 * Lists every avatar NPC from the master cache as a button. Clicking one sends its resource file
 * name to the icon view, and "flip" sends the last chosen id again.
 */
using UnityEngine;
using App;
using App.Controller;
using App.View.Common;
using System.Linq;
using App.Model.Master;
using BattleServer.Shared.Model;
using System.Collections.Generic;
using BattleServer.Shared.Logic;

public class NpcIconTest : ControllerBase {
	[SerializeField]
	private NpcIconView view;
    private string npcid;
    private List<App.Model.Master.AvatarNpc> avatarNpcList;

	void OnGUI()
	{
        // The list is rebuilt from the cache on every OnGUI call, so each draw shows the cache's
        // current contents.
        avatarNpcList = MasterCacher<AvatarNpcCacher, App.Model.Master.AvatarNpc>.Instance().ToList();
        if (avatarNpcList != null)
		{
            foreach (var avatarNpc in avatarNpcList)
            {
                if (GUILayout.Button(avatarNpc.name))
                {
                    npcid = avatarNpc.GetResourceFileName();
                    this.view.npcId = npcid;
                }
            }
        }
        // Until an NPC has been clicked, npcid is still null, and this assigns null to the view.
        if (GUILayout.Button("flip"))
        {
            this.view.npcId = npcid;
        }
    }

}
