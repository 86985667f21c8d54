/*
 * Drives one guild event area marker on a map. AddArea places and labels the marker only on its
 * first call, then on every call refreshes the tint, boss, challenge and clear indicators, stores
 * the area and starts the countdown through SetData. The countdown tracks the area's close date
 * first. After that date passes, it tracks the boss close date, but only if the area has a boss.
 * Loop waits and restarts itself until its date passes, then hides the timer and shows the clear
 * badge for cleared areas. CreateRoad clones a road segment under the same content parent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using App.Util;
using App.Model.Feature;
using App.Controller;
using App.Service;
using App.View.Guild;

public class GuildEventAreaController : ControllerBase
{
    // === Properties ===
    #region プロパティ

    [SerializeField]
    private GuildEventRewardView challengeController;

    [SerializeField]
    private Image_NGUI areaIcon;

    [SerializeField]
    private GameObject content;

    [SerializeField]
    private GameObject bossSpawn;

    [SerializeField]
    private GameObject entry;

    [SerializeField]
    private GameObject clear;

    [SerializeField]
    private Text areaName;

    [SerializeField]
    private Text remainTime;

    [SerializeField]
    private Text challengeNum;

    [SerializeField]
    private Button button;

    [SerializeField]
    private GameObject road;

    [SerializeField]
    private GuildEventRaidBossView raidBossView;

    [SerializeField]
    private RawImage raidBossImg;

    /// <summary>
    /// Last area passed to AddArea; SetData, Loop and the popup click all read it.
    /// </summary>
    public GuildEventArea area_info;

    /// <summary>
    /// Time left until the tracked close date, recomputed against server time on each use.
    /// </summary>
    private System.TimeSpan endLimit;

    /// <summary>
    /// Guards the one-time placement, so repeated AddArea calls only refresh state.
    /// </summary>
    private bool isLoaded;
    #endregion

    // === Public methods ===

    #region プライベートメソッド
    public void AddArea(GuildEventArea area)
    {
        if(!isLoaded)
        {
            // SetParent with worldPositionStays false keeps pos_x/pos_y as coordinates local to
            // content.
            transform.localPosition = new Vector3((float)area.pos_x, (float)area.pos_y, 0f);
            transform.SetParent(content.transform, false);
            areaName.text = area.name;
            areaIcon.meshType = SpriteMeshType.FullRect;
            areaIcon.UpdateSprite(area.iconImg);
            areaIcon.MakePixelPerfect();
            isLoaded = true;
        }

        if(area.status == GuildEventArea.AreaStatus.locked)
        {
            // Locked areas are tinted grey-blue; the else branch resets to white so an unlocked
            // refresh restores the colour.
            areaIcon.color = new Color(0.553f, 0.553f, 0.62f, 1f);
        }
        else
        {
            areaIcon.color = new Color(1f, 1f, 1f, 1f);
        }

        // The boss, entry and clear objects are only switched on here, never off, so a later call
        // with false leaves them as they were.
        if(area.boss)
        {
            bossSpawn.SetActive(true);
            raidBossView.gameObject.SetActive(true);
            // The boss is rendered into a 128x128 RenderTexture that raidBossImg displays.
            RenderTexture texture2D = raidBossView.Initialize(area.bossId, 128, 128, raidBossImg);
            raidBossImg.texture = texture2D;
        }

        if(area.challengeNum > 0)
        {
            entry.SetActive(true);
            challengeNum.text = string.Format(Localization.Get("GuildEventChallengeNumLabel"), area.challengeNum);
        }

        if(area.isClear)
        {
            clear.SetActive(true);
        }

        area_info = area;
        SetData();
    }

    public GameObject CreateRoad(GuildEventRoadPoint roadPoint)
    {
        GameObject go = (GameObject)Instantiate(road);
        go.transform.localPosition = new Vector3((float)roadPoint.x, (float)roadPoint.y, 0f);
        go.transform.localScale = road.transform.localScale;
        go.transform.SetParent(content.transform, false);
        // Width is the segment length and height a fixed 12, rotated about z by angle degrees;
        // distance 200 and angle 45 give a 200x12 bar tilted 45 degrees.
        go.GetComponent<RectTransform>().sizeDelta = new Vector2((float)roadPoint.distance, 12f);
        go.transform.Rotate(new Vector3(0f, 0f, (float)roadPoint.angle));
        go.SetActive(true);
        return go;
    }

    public void OnClickGuildEventAreaPopup()
    {
        challengeController.OnClickGuildEventAreaPopup(area_info, true);
    }

    private void SetData()
    {
        // A positive span means the area is still open; a close date one hour ahead gives 3600
        // seconds.
        endLimit = area_info.closeDate - HttpClient.ServerTimeNow;
        double totalSeconds = endLimit.TotalSeconds;
        remainTime.gameObject.transform.parent.gameObject.SetActive(totalSeconds > 0.0);
        remainTime.gameObject.SetActive(totalSeconds > 0.0);
        // The clear badge appears only once the area has closed, and only if it was cleared.
        clear.SetActive(totalSeconds <= 0.0 && area_info.isClear);
        if(totalSeconds > 0.0)
        {
            CoroutineWrapper.BeginCoroutine(this.Loop("area", area_info.closeDate), this);
            // Returning here keeps the boss timer from being considered while the area is still
            // open.
            return;
        }

        if(area_info.boss)
        {
            // Once the area has closed, a boss area switches to counting down the boss close date.
            endLimit = area_info.bossCloseDate - HttpClient.ServerTimeNow;
            totalSeconds = endLimit.TotalSeconds;
            GameObject gameObject = remainTime.gameObject.transform.parent.gameObject;
            gameObject.SetActive(true);
            remainTime.gameObject.SetActive(true);
            clear.SetActive(totalSeconds <= 0.0 && area_info.isClear);
            if(totalSeconds > 0.0)
            {
                CoroutineWrapper.BeginCoroutine(this.Loop("boss", area_info.bossCloseDate), this);
                return;
            }

            // With both dates passed, the timer is moved and shows the
            // GuildEventRemainTimeUnlimited label instead of a countdown.
            gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(77, -48.2f);
            remainTime.text = Localization.Get("GuildEventRemainTimeUnlimited");
        }
    }

    private IEnumerator Loop(string type, System.DateTime closeDate)
    {
        // Recomputed on every pass so the countdown follows the server clock.
        endLimit = closeDate - HttpClient.ServerTimeNow;
        if(endLimit.TotalSeconds <= 0.0)
        {
            if(type == "boss")
            {
                // The boss marker disappears when the boss time runs out.
                bossSpawn.SetActive(false);
            }
            remainTime.transform.parent.gameObject.SetActive(false);
            // The time check is always true in this branch, so the badge simply follows isClear.
            clear.SetActive(endLimit.TotalSeconds <= 0.0 && area_info.isClear);
        }
        else
        {
            string localize_txt = "GuildEventAreaRemaiTime";
            if(type == "boss")
            {
                remainTime.transform.parent.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(77, -48.2f);
                localize_txt = "GuildEventBossRemaiTime";
            }
            // Waits the number of seconds UnityUtil.RunningTime returns for this label and date,
            // then starts a fresh Loop instead of looping in place.
            yield return new WaitForSeconds(UnityUtil.RunningTime(remainTime, closeDate, localize_txt));
            CoroutineWrapper.BeginCoroutine(this.Loop(type, closeDate), this);
        }
    }
    #endregion
}
