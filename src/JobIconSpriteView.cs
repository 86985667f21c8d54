/*
 * Shows a job's icon on a main sprite plus outline sprites, chosen by job id either directly or
 * from a bound data path.
 */
using UnityEngine;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using App.View.Common.Bind;
using App.Util;
using App.View.Common;
using App.Model.Master;
using System;

public class JobIconSpriteView : BindSingleView
{
    [SerializeField] private UISprite spriteJob;
    [SerializeField] private UISprite[] outlines;

    /// <summary>
    /// Does nothing without a bind path. A non-null bound value is cast to int and used as the job
    /// id.
    /// </summary>
    public override void UpdateView() {
        if (String.IsNullOrEmpty(this.BindPath)) return;
        object img = this.GetByPath(this.BindPath);
        DebugWrap.Log("image:" + img);
        if (img != null) {
            this.JobID = (int)img;
        }
    }

    /// <summary>
    /// Sets the job's master icon name on the main sprite and every outline sprite, and resizes
    /// each to the sprite's native size.
    /// </summary>
    public int JobID {
        set {
            string icon = MasterCacher<JobCacher, Job>.Instance().FindMasterFromID(value).iconName;
            this.spriteJob.spriteName = icon;
            this.spriteJob.MakePixelPerfect();
            
            foreach (UISprite s in this.outlines) {
                s.spriteName = icon;
                s.MakePixelPerfect();
            }
        }
    }

    /// <summary>
    /// Only the main sprite is tinted here and in SetIconToWhite. The outlines keep their color.
    /// </summary>
    public void SetIconToGray() {
        this.spriteJob.color = Color.gray;
    }

    public void SetIconToWhite() {
        this.spriteJob.color = Color.white;
    }
}
