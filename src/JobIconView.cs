/*
 * Shows a job's level, short name and a countdown gauge: Recharge starts a timer, and Update
 * drains it each frame and sets the gauge fill to the remaining fraction.
 */
using UnityEngine;

public class JobIconView : App.View.ViewBase
{
    [SerializeField]
    private UISprite spriteJob;
    [SerializeField]
    private UISprite spriteJobGauge;
    [SerializeField]
    private UILabel labelJobLevel;
    [SerializeField]
    private UILabel labelJobName;

    float chargeTime;
    float chargeCounter;


    public int Level
    {
        get
        {
            // Reads the number back from the label; int.Parse throws if the label text is not an
            // integer.
            return int.Parse(labelJobLevel.text);
        }

        set
        {
            labelJobLevel.text = value.ToString();
        }
    }

    public string JobID
    {
        set
        {
            // The ID arrives as text and must parse as an integer before the master lookup.
            var jobID = int.Parse(value);
            var master = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.JobCacher, App.Model.Master.Job>.Instance().FindMasterFromID(jobID);
            labelJobName.text = master.shortName;
        }
    }

    float normlizeChargeTime
    {
        get
        {
            if (chargeTime == 0) { return 0; }
            return chargeCounter / chargeTime;
        }
    }


    #region public

    public void Recharge(float duration)
    {
        chargeTime = chargeCounter = duration;
    }

    #endregion

    void Update()
    {
        if (chargeCounter > 0)
        {
            chargeCounter -= Time.deltaTime;
            if (chargeCounter <= 0)
            {
                // Zeroing chargeTime makes normlizeChargeTime return 0, so the gauge ends empty;
                // e.g. after Recharge(2), one second later the fill is 0.5.
                chargeTime = 0;
            }

            spriteJobGauge.fillAmount = normlizeChargeTime;
        }
    }
}
