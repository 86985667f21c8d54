/*
 * Builds the quest lobby title for a stage id. It looks the stage up, then picks the localized
 * title text. Adventure-map stages also get an icon, a recommended-level suffix and a continue
 * marker, and normal-world stages get an upper-case grade suffix. The font is then stepped through
 * the configured sizes until the text fits left of a marker widget, and CheckPosition measures the
 * right edge of the rightmost visible element.
 */
using UnityEngine;
using System;
using App.Model.Master;
using App.Util;
using BattleServer.Shared.Logic;

namespace App.View.Quest
{
  public class QuestTitleView : ViewBase
  {
    [SerializeField]
    private UISprite icon;
    [SerializeField]
    private Common.TextView title;
    [SerializeField]
    private GameObject canContinueIcon;
    [SerializeField]
    private UIWidget maxPositionObject;

    [SerializeField]
    private Common.TextViewSetting.FontSize[] fontSizes;

    public int stageId
    {
      set
      {
        var stage = MasterCacher<StageCacher, Stage>.Instance().FindFromID(value);

        title.text = stage == null ? Localization.Get("QuestLobbyLabelNotSelectedStage") : stage.LobbyText;
        var isContinue = false;
        icon.gameObject.SetActive(false);
        title.transform.localPosition = Vector3.zero;
        if (stage != null)
        {
          if (stage.area.world.isAdventureMap)
          {
            icon.gameObject.SetActive(true);
            var stageMission = Array.Find(Global.MasterService.missionExplore, a => a.stageId == value);
            icon.atlas = stageMission.GetAtlas();
            icon.spriteName = stageMission.GetResourceFileName();
            title.text = title.text + string.Format(Localization.Get("MissionLvLobby"), stage.recommendedLevel);
            // Moves the title right by one icon width so the text starts after the icon instead of
            // under it.
            title.transform.localPosition = new Vector3(icon.width * 1.0f, 0, 0);
            // The continue marker is shown only for adventure-map stages whose continueCount is
            // zero.
            isContinue = stage.continueCount == 0;
          }
          else if (stage.area.world.IsNormalWorld)
          {
            title.text = title.text + " " + stage.grade.ToString().ToUpper();
          }
        }

        canContinueIcon.SetActive(isContinue);

        var count = 0;
        // The first size is always applied, so fontSizes needs at least one entry; each further
        // size is tried only while the edge still passes the limit. Example: with three sizes that
        // overflow at sizes 0 and 1, size 2 is applied and the loop ends whether or not it fits.
        do
        {
          title.SetFont(title.fontName, fontSizes[count++]);
        } while (CheckPosition() && count < fontSizes.Length);
      }
    }

    public string text
    {
      get { return title.text; }
    }

    bool CheckPosition()
    {
      var maxPositionx = maxPositionObject.transform.localPosition.x;
      if (canContinueIcon.activeSelf)
      {
        // When the continue marker is visible it is the rightmost element, and its right edge is
        // its center x plus half its sprite width.
        return canContinueIcon.transform.localPosition.x + canContinueIcon.GetComponentInChildren<UISprite>().width * 0.5f > maxPositionx;
      }
      return title.transform.localPosition.x + title.width > maxPositionx;
    }
  }

}
