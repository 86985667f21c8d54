/*
 * A chest schedule entry that maps the snake_case JSON keys chest_id, start_date and end_date onto
 * its fields.
 */
using System;

namespace App.Model.Chest
{
    public class Salary : ModelBase
    {
        // XLSのシートのリソースID
        public const string resourceId = "oibnd00604";

        public int id;
        [JsonFx.JsonName(Name = "chest_id")]
        public int chestId;
        [JsonFx.JsonName(Name = "start_date")]
        public DateTime startDate;
        [JsonFx.JsonName(Name = "end_date")]
        public DateTime endDate;
    }
}
