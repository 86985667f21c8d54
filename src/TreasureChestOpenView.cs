using UnityEngine;
using BattleServer.Shared.Model;
using App.Util;
using BattleServer.Shared;

public class TreasureChestOpenView : MonoBehaviour
{
	/// <summary>普通宝箱テクスチャ</summary>
	[SerializeField] Texture NormalChest;
	/// <summary>レア宝箱テクスチャ</summary>
	[SerializeField] Texture RareChest;
	/// <summary>上パーツ</summary>
	[SerializeField] GameObject upper;
	/// <summary>下パーツ</summary>
	[SerializeField] GameObject lower;

	// Use this for initialization
	void Start ()
	{
		
	}

	/// <summary>
	/// 前景ベースの宝箱テクスチャタイプ切り替え
	/// </summary>
	public RarityType chestType
	{
		set
		{
			// Only none, normal and rare change the texture; any other rarity leaves both parts showing
			// whatever texture they already had.
			switch(value)
			{
			case RarityType.none:
			case RarityType.normal:
				// Assigning through .material gives each renderer its own material instance, so
				// the change does not spread to other chests that share the asset.
				lower.GetComponent<Renderer>().material.mainTexture = this.NormalChest;
				upper.GetComponent<Renderer>().material.mainTexture = this.NormalChest;
				break;
			case RarityType.rare:
				lower.GetComponent<Renderer>().material.mainTexture = this.RareChest;
				upper.GetComponent<Renderer>().material.mainTexture = this.RareChest;
				break;
			}
		}
	}
}
