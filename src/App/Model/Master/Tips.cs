/*
 * Tip master row with display text, a resource id, a condition map, a weight and an open and close
 * window. The date properties parse the stored strings on every read and fall back to a default
 * DateTime instead of throwing.
 */
using App.Util;
using System;

namespace App.Model.Master
{
    [System.Serializable]
    public class Tips : ModelBase
    {
        public int id;
        public string text;
        public string resource_id;
        public StringStringDictionary conditions;// eg. gem >=100 ,level <= 300
        public int weight;
        public string open_date;
        public string close_date;

        public DateTime openDate
        {
            get
            {
                DateTime date;
                if (DateTime.TryParse(open_date, out date))
                {
                    return date;
                }
                else
                {
                    // Unparsable or null text gives new DateTime(), the minimum value at year 1,
                    // so a bad open_date compares as earlier than any real time.
                    return new DateTime();
                }
            }
        }

        public DateTime closeDate
        {
            get
            {
                DateTime date;
                if (DateTime.TryParse(close_date, out date))
                {
                    return date;
                }
                else
                {
                    // The same fallback applies to the close date, where it compares as already
                    // past.
                    return new DateTime();
                }
            }
        }
    }
}
