/*
 * Shows one area row of the stage select list: title, area number, background sprite, and either a
 * new marker or, in a weekly world, a countdown to when the area closes. GetCloseTime picks the
 * weekly quest that is open now, runs on today's weekday and includes this area. For all-day
 * quests it pushes the close time across the following scheduled days. SetLimitTime refreshes the
 * countdown and starts itself again after the wait it is given.
 */
using App.Controller.WorldMap;
using App.Model;
using App.Model.Master;
using App.Model.Quest;
using App.Util;
using App.View.Common;
using App.View.Common.Button;
using BattleServer.Shared.Logic;
using System;
using System.Collections;
using UnityEngine;

namespace App.View.WorldMap
{
	public class StageSelectAreaListItemView : ListViewBase
	{
		[SerializeField] private GameObject contentsRoot = null;
		[SerializeField] private GameObject sprNew = null;
		[SerializeField] private TextView titleText = null;
		[SerializeField] private TextView areaText = null;
		[SerializeField] private ButtonBase backgroundButton = null;
		[SerializeField] private SpriteView bg_BK = null;
        [SerializeField] private UISprite bgImg = null;
        [SerializeField] private TextView limitTime = null;

        public App.Model.Quest.Area Area { get; protected set; }
        public App.Model.Master.Area Master { get; protected set; }

		private bool _selected;
		/// <summary>
		/// A selected row shows its highlight and disables its button, so it can't be pressed
		/// again.
		/// </summary>
		public bool Selected { get { return _selected; } set { _selected = value; bg_BK.alpha = value ? 1 : 0; backgroundButton.buttonEnabledStatus = !value; } }

        private DateTime GetCloseTime()
        {
            var currentTime = App.Service.HttpClient.ServerTimeNow;
            // Weekday in the invariant culture, such as Mon, compared with the entries in each
            // quest's weeks.
            var dayOfWeek = currentTime.ToString("ddd", System.Globalization.CultureInfo.InvariantCulture);

            // The first quest in master order that passes all three checks is used.
            var weeklyQuest = Array.Find(Global.MasterService.weekly, (WeeklyQuest m) => {
                if(!m.isOpen(App.Service.HttpClient.ServerTimeNow)) return false;
                var exist = Array.Exists(m.weeks, week => week == dayOfWeek);
                if(!exist) return false;
                return Array.Exists(m.area_ids, area_id => area_id == Area.area_id);
            });

            var closeTime = weeklyQuest.closeTime(App.Service.HttpClient.ServerTimeNow);
            // For an all-day quest each following scheduled day adds one day: with weeks Mon, Tue,
            // Wed and today Mon, Tue and Wed each add a day and Thu stops the loop, so it closes
            // two days after today's close time. If the loop passes seven days, as when all seven
            // weekdays are listed, the result is DateTime.MaxValue.
            if(weeklyQuest.open_time == "00:00:00" && weeklyQuest.close_time == "23:59:59")
            {
                currentTime = currentTime.AddDays(1);
                var weekCount = 0;
                while(Array.Exists(weeklyQuest.weeks, week => week == currentTime.ToString("ddd", System.Globalization.CultureInfo.InvariantCulture))) {
                    currentTime = currentTime.AddDays(1);
                    closeTime = closeTime.AddDays(1);
                    if(7 < ++weekCount) {
                        closeTime = DateTime.MaxValue;
                        break;
                    }
                }
            }

            return closeTime;
        }

        private IEnumerator SetLimitTime(DateTime closeTime)
        {
        	// DateTime.MaxValue hides the countdown entirely.
        	if(closeTime == DateTime.MaxValue)
            {
                limitTime.transform.parent.gameObject.SetActive(false);
                yield break;
            }
            
            // The returned value is the number of seconds until the next refresh; 0 stops
            // updating.
            int wait = limitTime.SetLimitTime(closeTime);
            if(wait == 0) {
                yield break;
            }

            yield return new WaitForSeconds(wait);
            CoroutineWrapper.BeginCoroutine(SetLimitTime(closeTime), this);
        }


        public override void UpdateWidget(ModelBase model)
		{
			if (model != null)
			{
				var area = model as App.Model.Quest.Area;
                Master = MasterCacher<AreaCacher, Model.Master.Area>.Instance().FindFromID(area.area_id);
				this.Area = area;

				titleText.text = Master.name;

                // The stage select dialog must be open, since its controller decides whether this
                // is a weekly world.
                var ctrl = Global.SceneManager.FindDialog(Util.SceneManager.Prefabs.StageSelectDialog) as StageSelectController;
                if(ctrl.GetCurrentWorld().IsWeekWorld) {
                    sprNew.SetActive(false);
                    limitTime.transform.parent.gameObject.SetActive(true);
                    var closeTime = GetCloseTime();
                    CoroutineWrapper.BeginCoroutine(SetLimitTime(closeTime), this);
                }else {
                    sprNew.SetActive(area.is_new);
                    limitTime.transform.parent.gameObject.SetActive(false);
                }

				areaText.text = Master.AreaNumberText;

                // The background changes only when an atlas is found for the sprite name;
                // otherwise the previous sprite stays.
                UIAtlas atlas = App.Model.Master.Stage.iconAtlasList.GetAtlas(Master.bgImg);
                if(atlas != null)
                {
                    bgImg.atlas = atlas;
                    bgImg.spriteName = Master.bgImg;
                }
                
				base.UpdateWidget(model);
			}
		}
	}
}
