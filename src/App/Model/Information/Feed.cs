/*
 * Holds one feed entry and turns its type and timestamp into localized display text. The
 * button-text methods pick a label from the entry's FeedType. GetTimeText measures the time since
 * ins_date against the local clock and reports it in the largest whole unit. The methods share
 * only the entry's fields, so they can be called in any order.
 */
using System;
using App.Model.Chat;

namespace App.Model.Information
{
    public class Feed : ModelBase
    {
        public int id;
        public string room_id;
        public string request_id;
        public FeedType type;
        public string guild_message;
        public string message;
        public Uri url;
        public DateTime ins_date;
        public Sender sender;

        public Feed() {}
        
        public String GetButtonText()
        {
            // Feed types not listed below keep this empty string, so the caller gets no label for
            // them.
            var ret = string.Empty;
            switch (type)
            {
                case FeedType.quest_invite:
                case FeedType.chat_invite:
                case FeedType.guild_invite:
                    ret = Localization.Get("TickerButtonTextAttend"); 
                    break;
                case FeedType.guild_requesting:
                    ret = Localization.Get("detail");
                    break;
                case FeedType.friend_request:
                    ret = Localization.Get("TickerButtonTextAccept");
                    break;
            }
            return ret;
        }

        public String GetIgnoreButtonText()
        {
            var ret = string.Empty;
            switch (type)
            {
                case FeedType.guild_requesting:
                    ret = Localization.Get("GuildRequestCancel");
                    break;
                // Every type other than guild_requesting, including types with no main button
                // text, gets the generic absent label.
                default:
                    ret =  Localization.Get("TickerButtonTextAbsent");
                    break;
            }
            return ret;
        }

        public String GetTimeText()
        {
            // The TimeSpan parts are separate components, so 1 day 5 hours gives Days 1 and Hours
            // 5; only the largest nonzero unit is shown. For example, 2 h 30 min gives Days 0 and
            // Hours 2, which takes the hour branch with "2".
            var diff = DateTime.Now - ins_date;
            var day = diff.Days;
            var hours = diff.Hours;
            // A future ins_date gives a negative or zero day, hour and minute, so it skips both
            // branches above and shows "0" minutes through this clamp.
            var minutes = diff.Minutes < 0 ? 0 : diff.Minutes;
            var timeText = string.Empty;
            if (day > 0)
            {
                timeText = string.Format(Localization.Get("FeedTimeDay"), day.ToString());
            }
            else if (hours > 0)
            {
                timeText = string.Format(Localization.Get("FeedTimeHour"), hours.ToString());
            }
            else
            {
                timeText = string.Format(Localization.Get("FeedTimeMinute"), minutes.ToString());
            }
            return timeText;
        }
    }
}
