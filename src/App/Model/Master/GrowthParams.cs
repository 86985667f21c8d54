/*
 * Pairs the basic-stat growth table and the resistance growth table under the JSON keys bs and re.
 */
using System;
using JsonFx;

namespace App.Model.Master
{
    [Serializable]
    public class GrowthParams
    {
        [JsonName(Name = "bs")]
        public GrowthBasicStatus basicStatus;
        [JsonName(Name = "re")]
        public GrowthResistance resistance;

        public GrowthParams()
        {
        }
    }
}
