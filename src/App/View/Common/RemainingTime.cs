/*
 * Formats the time left until a given moment, measured against the server clock, into coloured
 * NGUI text. Both methods pick one unit: whole days in the serialized default colour, else hours
 * in orange, else minutes in red. That value goes into a localized template whose first slot takes
 * the fontColor code and whose second slot takes the coloured value. The two methods differ only
 * in the template key they use.
 */
using App.Util;
using System;

namespace App.View.Common
{
    /// <summary>
    /// 残り時間
    /// </summary>
    public class RemainingTime : ViewBase
    {
        [UnityEngine.SerializeField]
        private TextView timeText;

        [UnityEngine.SerializeField]
        private TextViewSetting.FontColor defaultColor;

        [UnityEngine.SerializeField]
        private TextViewSetting.FontColor fontColor = TextViewSetting.FontColor.LightYellow;

        public void SetRemaingTime(DateTime term)
        {
            // Days, Hours and Minutes are TimeSpan components, not totals: for 1 day 5 hours, days
            // is 1 and hours is 5, and only the day count is shown.
            var span = term - App.Service.HttpClient.ServerTimeNow;
            var days = span.Days;
            var hours = span.Hours;
            var min = span.Minutes;
            string remainingTime = string.Empty;

            // 色コード取得
            string color = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(fontColor));
            string red = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.GaugeRed));
            string orange = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.GaugeOrange1));

            // Example: 0 days, 3 hours, 40 minutes gives hours 3, shown in orange with the
            // localized hours word, and the 40 minutes are dropped. When days and hours are both
            // zero or negative, as for a term already past, the minutes branch is taken.
            if (days>0)
            {
                // 日を表示
                string defaultColorCode = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(defaultColor));
                // The [code]text[-] markup colours only the value inside the template; the rest
                // takes the colour passed as the first argument.
                remainingTime = string.Format(Localization.Get("MissionResidualTime"), color, string.Format("[{0}]{1}[-]", defaultColorCode, days + Localization.Get("day")));
            }
            else if (hours > 0)
            {
                // 時間（オレンジ）を表示
                remainingTime = string.Format(Localization.Get("MissionResidualTime"), color, string.Format("[{0}]{1}[-]", orange, hours + Localization.Get("hours")));
            }
            else
            {
                // 分（赤）を表示
                remainingTime = string.Format(Localization.Get("MissionResidualTime"), color, string.Format("[{0}]{1}[-]", red, min + Localization.Get("minute")));
            }
            
            timeText.text = remainingTime;
        }

        /// <summary>
        /// Same unit selection and colours as SetRemaingTime, but with the MissionExpireTime
        /// template.
        /// </summary>
        public void SetExpireTime(DateTime term)
        {
            var span = term - App.Service.HttpClient.ServerTimeNow;
            var days = span.Days;
            var hours = span.Hours;
            var min = span.Minutes;

            string remainingTime = string.Empty;

            // 色コード取得
            string color = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(fontColor));
            string red = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.GaugeRed));
            string orange = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.GaugeOrange1));

            if (days > 0)
            {
                // 日を表示
                string defaultColorCode = UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(defaultColor));
                remainingTime = string.Format(Localization.Get("MissionExpireTime"), color, string.Format("[{0}]{1}[-]", defaultColorCode, days + Localization.Get("day")));
            }
            else if (hours > 0)
            {
                // 時間（オレンジ）を表示
                remainingTime = string.Format(Localization.Get("MissionExpireTime"), color, string.Format("[{0}]{1}[-]", orange, hours + Localization.Get("hours")));
            }
            else
            {
                // 分（赤）を表示
                remainingTime = string.Format(Localization.Get("MissionExpireTime"), color, string.Format("[{0}]{1}[-]", red, min + Localization.Get("minute")));
            }

            timeText.text = remainingTime;
        }
    }
}
