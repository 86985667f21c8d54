// 地力攻略採掘の道
namespace App.Model.Feature 
{
    /// <summary>
    /// One point on the event map's road; isClear is read from the JSON key is_clear.
    /// </summary>
    public class GuildEventRoadPoint
    {
        public string key;

        public float x;
        public float y;
        public float distance;
        public float angle;

        [JsonFx.JsonName(Name = "is_clear")]
        public bool isClear;
    }
}
