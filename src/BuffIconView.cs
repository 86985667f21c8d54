using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of buff icons: each buff id takes the next free slot, its sprite named by the id, and
/// removing one moves the later icons up.
/// </summary>
public class BuffIconView : App.View.ViewBase
{
    [SerializeField]
    private UISprite[] spriteBuffs;

    private readonly List<string> buffIDs = new List<string>();

    /// <summary>
    /// A buff already shown, or one past the last slot, is ignored.
    /// </summary>
    public void AddBuff(string buffID)
    {
        if (buffIDs.Contains(buffID) || buffIDs.Count >= spriteBuffs.Length)
        {
            return;
        }
        buffIDs.Add(buffID);
        Render();
    }

    public void RemoveBuff(string buffID)
    {
        if (buffIDs.Remove(buffID))
        {
            Render();
        }
    }

    private void Render()
    {
        for (int i = 0; i < spriteBuffs.Length; i++)
        {
            bool active = i < buffIDs.Count;
            spriteBuffs[i].gameObject.SetActive(active);
            if (active)
            {
                spriteBuffs[i].spriteName = buffIDs[i];
            }
        }
    }
}
