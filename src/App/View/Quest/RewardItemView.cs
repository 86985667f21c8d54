/*
 * Shows one reward slot that first appears as a chest of a rarity and is then opened to reveal the
 * bonus content. ResetAnimation hides all parts. PlayChestAnimation pops the chest in, and
 * PlayAnimation swaps the chest for the content, name and background and marks the reveal done.
 * SkipAnimation performs the same reveal unless PlayAnimation already did. Both coroutines end on
 * their first step, so the tweens and effects go on after they return.
 */
using UnityEngine;
using System.Collections.Generic;
using App.View.Common;
using System.Collections;
using Holoville.HOTween;
using Sy.Util;
using App.Model;
using BattleServer.Shared.Model;

namespace App.View.Quest
{
  public class RewardItemView : ViewBase
  {
    [SerializeField]
    Common.BonusContentView view;

    [SerializeField]
    SpriteView chest;

    [SerializeField]
    SpriteView background;

    [SerializeField]
    GameObject steal;

    [SerializeField]
    Common.TextView name;

    bool isEndAnimation;

    RarityType _chestType;

    /// <summary>
    /// Maps each rarity to its chest sprite; none clears the sprite, and a rarity missing from the
    /// table makes the chestType setter throw KeyNotFoundException.
    /// </summary>
    static Dictionary<RarityType, string> RarityTypeToSpriteName = new Dictionary<RarityType, string>
      {
        { RarityType.none, null },
        { RarityType.normal, "treasure_000" },
        { RarityType.medium, "treasure_002" },
        { RarityType.rare, "treasure_001" },
      };

    public BonusContent content
    {
      set { view.content = value; }
    }

    public RarityType chestType
    {
      set
      {
        _chestType = value;
        chest.spriteName = RarityTypeToSpriteName[value];
      }
      get
      {
        return _chestType;
      }
    }

    public bool isSteal
    {
      set { steal.SetActive(value); }
    }

    public void ResetAnimation()
    {
      isEndAnimation = false;
      transform.localScale = Vector3.one;
      name.text = string.Empty;
      view.gameObject.SetActive(false);
      background.gameObject.SetActive(false);
      chest.gameObject.SetActive(false);
    }

    public IEnumerator PlayChestAnimation()
    {
      name.text = string.Empty;
      view.gameObject.SetActive(false);
      background.gameObject.SetActive(false);
      chest.gameObject.SetActive(true);

      chest.transform.localScale = Vector3.zero;
      SyAudio.PlaySystemSE("sys_chest_drop");
      // The two tweens run back to back: 0 to 0.1 s grows the chest from 0 to 1.5 with
      // EaseInQuart, and 0.1 to 0.3 s settles it at 1 with EaseOutQuart, giving a 0.3 s overshoot
      // pop.
      Sequence seq = new Sequence();
      seq.Insert(0.0f, HOTween.To(chest.transform, 0.1f, new TweenParms().
        Prop("localScale", Vector3.one * 1.5f).
        Ease(EaseType.EaseInQuart)));
      seq.Insert(0.1f, HOTween.To(chest.transform, 0.2f, new TweenParms().
        Prop("localScale", Vector3.one).
        Ease(EaseType.EaseOutQuart)));
      seq.Play();
      // Returns at once, so a caller that yields on this coroutine does not wait for the pop to
      // finish.
      yield break;
    }

    public IEnumerator PlayAnimation()
    {
      SyAudio.PlaySystemSE("sys_orb_revival");

      var loader = GetComponent<XffectLoaderOnNgui>();
      loader.LoadEffect("ui_common_star");

      view.gameObject.SetActive(true);
      name.text = view.bonusContentName;
      background.gameObject.SetActive(true);
      chest.gameObject.SetActive(false);
      // Set only here, so SkipAnimation after PlayAnimation does nothing rather than replaying the
      // sound and effect.
      isEndAnimation = true;
      yield break;
    }

    public void SkipAnimation()
    {
      // Skipping repeats the reveal without any chest tween, and it does not set isEndAnimation
      // itself.
      if (isEndAnimation)
      {
        return;
      }
      SyAudio.PlaySystemSE("sys_orb_revival");
      var loader = GetComponent<XffectLoaderOnNgui>();
      loader.LoadEffect("ui_common_star");

      view.gameObject.SetActive(true);
      name.text = view.bonusContentName;
      background.gameObject.SetActive(true);
      chest.gameObject.SetActive(false);
    }
  }
}
