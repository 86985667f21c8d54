/*
 * Gives TabController a public tab index that is hidden from the inspector.
 */
using UnityEngine;

using BattleServer.Shared.Logic;
using App.Model;

namespace App.Controller.Mission
{
	public class TabIndexController : TabController
	{
		[HideInInspector]
		public int tabIndex;
	}
}
