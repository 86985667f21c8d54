/*
 * Data model for a social post with reward contents and an open/close window. The JSON key
 * can_receive maps to canReceive.
 */
using System;
using JsonFx;

namespace App.Model
{
    public class SnsPost : ModelBase
    {
        public int id;

        public string comment;

        public string url;

        public BonusContent[] reward;

        [JsonName(Name = "can_receive")]
        public bool canReceive;

        public DateTime open_date, close_date;


    }
}
