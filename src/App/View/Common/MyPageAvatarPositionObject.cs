/*
 * Hands out avatar placement nodes for the my page screen from an inspector-set array. The first
 * entry is the owner's avatar node and the rest are for other avatars. GetNpcNode creates a child
 * node once, copying the owner node's local transform, and returns that same node on later calls.
 */
using App.Model;
using System.Linq;
using UnityEngine;

namespace App.View.Common
{
	// マイページのアバター用ノード(立ち位置)
	public class MyPageAvatarPositionObject : MonoBehaviour
	{
		//Inspector上で設定
		[SerializeField]
		private Transform[] positions;

		//NPCの配置場所
		private Transform npcPosition;

		//アバター配置用のノードを取得
		public Transform[] GetAvatarNodes()
		{
			return this.positions.Skip(1).ToArray();
		}

		//自分の所持しているアバターの表示場所用ノードを取得
		public Transform GetOwnAvatarNode()
		{
			return this.positions.First();
		}

		//NPCの配置場所
		public Transform GetNpcNode()
		{
			if( this.npcPosition == null ){
				Transform own = this.GetOwnAvatarNode();
				this.npcPosition = NGUITools.AddChild(this.gameObject).transform;
				this.npcPosition.name = "NpcNode";
				this.npcPosition.localPosition = own.localPosition;
				this.npcPosition.localRotation = own.localRotation;
				this.npcPosition.localScale = own.localScale;
			}
			return this.npcPosition;
		}		
	}
}
