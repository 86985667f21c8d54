/*
 * Label that applies its inspector font, size, colour and effect presets on Awake, and can show a
 * countdown in one of three formats.
 */
using App.NGUI;
using App.Service;
using UnityEngine;

namespace App.View.Common
{
    using Localization = I2.Loc.Localization;
    public class TextView : NGUIUILabel
    {
        public TextViewSetting.FontName fontName;
        public TextViewSetting.FontSize fontSizeType;
        public TextViewSetting.FontColor fontColor;
        public TextViewSetting.EffectPreset effectPreset;

        private void Awake()
        {
            Render();
        }

        public void Render()
        {
            this.SetFont(fontName, fontSizeType);
            this.SetTextColor(fontColor);
            this.SetEffectPreset(effectPreset);
        }

        /// <summary>
        /// 制限時間を作成
        /// </summary>
        public int SetLimitTime(System.DateTime closeTime)
        {
            // Remaining time is counted from the server's current time.
            return SetLimitTime(closeTime - HttpClient.ServerTimeNow);
        }

        /// <summary>
        /// 制限時間を作成
        /// </summary>
        public int SetLimitTime(System.TimeSpan ts)
        {
            if(ts < System.TimeSpan.Zero)
            {
                ts = System.TimeSpan.Zero;
            }

            // Returns 0 for the day format, 60 for hours and minutes, 1 for minutes and seconds; a
            // negative span shows 00:00. Examples: 47 hours gives 1 plus the localized day word, 2
            // h 5 min gives 02:05, 45 min 30 s gives 45:30.
            var timeHour = (int)ts.TotalHours;
            if (timeHour >= 24)
            {
                // Whole days, truncated.
                var timeDay = (int)ts.TotalDays;
                this.SetFont(fontName, TextViewSetting.FontSize.ExtraSuperSmall);
                text = timeDay + Localization.Get("day");
                return 0;
            }
            if (timeHour >= 1)
            {
                this.SetFont(fontName, TextViewSetting.FontSize.ExtraSmall);
                text = string.Format("{0}:{1}", timeHour.ToString("00"), ts.Minutes.ToString("00"));
                return 60;
            }

            this.SetFont(fontName, TextViewSetting.FontSize.ExtraSmall);
            text = string.Format("{0}:{1}", ts.Minutes.ToString("00"), ts.Seconds.ToString("00"));
            return 1;
        }
    }
}
