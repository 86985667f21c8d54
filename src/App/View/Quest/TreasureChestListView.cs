/*
 * Keeps running counts of normal, medium and rare treasure chests and shows each count in its own
 * label. Add and Sub change one count by one and refresh only that label, and Clear zeroes all
 * three and refreshes every label. Any other rarity, such as none, changes nothing.
 */
using UnityEngine;
using App.Model;
using BattleServer.Shared.Model;
using App.View.Common;

namespace App.View.Quest
{
  public class TreasureChestListView : ViewBase
  {
    [SerializeField]
    TextView normalTreasureCountText;

    [SerializeField]
    TextView mediumTreasureCountText;

    [SerializeField]
    TextView rareTreasureCountText;

    /// <summary>
    /// The counts start at 0, but the labels keep their prefab text until one of the methods writes
    /// to them.
    /// </summary>
    int normalTreasureCount;

    int mediumTreasureCount;

    int rareTreasureCount;

    public void AddTreasureChest(RarityType type)
    {
      switch (type)
      {
        case RarityType.normal:
          normalTreasureCount++;
          normalTreasureCountText.text = normalTreasureCount.ToString();
          break;
        case RarityType.medium:
          mediumTreasureCount++;
          mediumTreasureCountText.text = mediumTreasureCount.ToString();
          break;
        case RarityType.rare:
          rareTreasureCount++;
          rareTreasureCountText.text = rareTreasureCount.ToString();
          break;
      }
    }

    /// <summary>
    /// There is no lower bound, so subtracting from a count of 0 shows -1.
    /// </summary>
    public void SubTreasureChest(RarityType type)
    {
      switch (type)
      {
        case RarityType.normal:
          normalTreasureCount--;
          normalTreasureCountText.text = normalTreasureCount.ToString();
          break;
        case RarityType.medium:
          mediumTreasureCount--;
          mediumTreasureCountText.text = mediumTreasureCount.ToString();
          break;
        case RarityType.rare:
          rareTreasureCount--;
          rareTreasureCountText.text = rareTreasureCount.ToString();
          break;
      }
    }

    /// <summary>
    /// Writes all three labels, so calling it before the first chest is added makes each label read
    /// "0".
    /// </summary>
    public void ClearTreasureChest()
    {
      normalTreasureCount = 0;
      mediumTreasureCount = 0;
      rareTreasureCount = 0;

      normalTreasureCountText.text = normalTreasureCount.ToString();
      mediumTreasureCountText.text = mediumTreasureCount.ToString();
      rareTreasureCountText.text = rareTreasureCount.ToString();
    }
  }
}
