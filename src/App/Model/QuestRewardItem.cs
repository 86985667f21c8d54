/*
 * A quest reward's rarity, bonus content and is_steal flag.
 */
using JsonFx;
using UnityEngine;
using BattleServer.Shared.Model;

namespace App.Model 
{
    public class QuestRewardItem : ModelBase
    {
		public RarityType rarity;
		public bool is_steal;
		public BonusContent content;
    }
}
