using System.Collections;
using UnityEngine;
using BattleServer.Shared.Model;

namespace App.Controller.Quest
{
	/// <summary>
	/// The stage clear panel: treasure chests drop into their places one after another, each
	/// showing what it holds, and are hidden again; an item level-up notice can be shown too.
	/// Each chest object has a "chest" sprite and a "content" label.
	/// </summary>
	public class StageClearPanelController : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] chests;
		// Chest sprite per rarity, indexed by RarityType.
		[SerializeField]
		private string[] chestSpriteNames = new string[0];
		[SerializeField]
		private GameObject itemLevelUp;
		[SerializeField]
		private float dropHeight = 200f;
		[SerializeField]
		private float dropTime = 0.3f;
		[SerializeField]
		private float hideTime = 0.2f;
		[SerializeField]
		private float itemLevelUpTime = 1.5f;

		private Vector3[] chestPositions;

		private void Awake()
		{
			chestPositions = new Vector3[chests.Length];
			for (int i = 0; i < chests.Length; i++)
			{
				chestPositions[i] = chests[i].transform.localPosition;
				chests[i].SetActive(false);
			}
			if (itemLevelUp != null)
			{
				itemLevelUp.SetActive(false);
			}
		}

		/// <summary>
		/// Drops the chest of index from above into its place; keyContent is the localization key
		/// of what it holds.
		/// </summary>
		public IEnumerator DropTreasureChest(RarityType type, int index, string keyContent)
		{
			var chest = chests[index];
			if ((int)type < chestSpriteNames.Length)
			{
				chest.transform.Find("chest").GetComponent<UISprite>().spriteName = chestSpriteNames[(int)type];
			}
			chest.transform.Find("content").GetComponent<UILabel>().text = Localization.Get(keyContent);

			Vector3 to = chestPositions[index];
			Vector3 from = to + new Vector3(0f, dropHeight, 0f);
			chest.transform.localPosition = from;
			chest.SetActive(true);
			float time = 0f;
			while (time < dropTime)
			{
				time += Time.deltaTime;
				chest.transform.localPosition = Vector3.Lerp(from, to, time / dropTime);
				yield return null;
			}
			chest.transform.localPosition = to;
		}

		/// <summary>
		/// Fades the chest of index and what it holds out, then hides it.
		/// </summary>
		public IEnumerator HideTreasureItem(int index)
		{
			var chest = chests[index];
			var widget = chest.GetComponent<UIWidget>();
			float time = 0f;
			while (widget != null && time < hideTime)
			{
				time += Time.deltaTime;
				widget.alpha = Mathf.Lerp(1f, 0f, time / hideTime);
				yield return null;
			}
			chest.SetActive(false);
			if (widget != null)
			{
				widget.alpha = 1f;
			}
		}

		public IEnumerator ShowItemLevelUp()
		{
			itemLevelUp.SetActive(true);
			yield return new WaitForSeconds(itemLevelUpTime);
			itemLevelUp.SetActive(false);
		}
	}
}
