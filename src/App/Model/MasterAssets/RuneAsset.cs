/*
 * Rune master asset holding a rune array and three string-keyed dictionaries for equipment,
 * potential and material data, mirrored by RuneJson. The serializable dictionary and list
 * subclasses give those generic containers concrete types. RunePotentialStatusList.FromObject
 * turns a loosely typed object array of dictionaries into a typed list.
 */
using App.Util;
using App.Model.Master;
using System.Collections.Generic;
using System.Linq;

namespace App.Model.MasterAssets
{
    [Master("/master/rune", typeof(RuneJson))]
    class RuneAsset : MasterAssetBase
    {
        public Rune[] runes = new Rune[] { };
        public StringInt32ArrayDictionary rune_equipment = new StringInt32ArrayDictionary();
        public StringRunePotentialStatusArrayDictionary rune_potential = new StringRunePotentialStatusArrayDictionary();
        public StringRuneMaterialStatusArrayDictionary rune_material = new StringRuneMaterialStatusArrayDictionary();
    }

    class RuneJson
    {
        public Rune[] runes = new Rune[] { };
        public StringInt32ArrayDictionary rune_equipment = new StringInt32ArrayDictionary();
        public StringRunePotentialStatusArrayDictionary rune_potential = new StringRunePotentialStatusArrayDictionary();
        public StringRuneMaterialStatusArrayDictionary rune_material = new StringRuneMaterialStatusArrayDictionary();
    }

    [System.Serializable]
    public class StringRunePotentialStatusArrayDictionary : ScriptableDictionary<string, RunePotentialStatusList> { }

    [System.Serializable]
    public class RunePotentialStatusList : ScriptableList<RunePotentialStatus>
    {
        public static RunePotentialStatusList FromObject(object[] arr)
        {
            RunePotentialStatusList ret = new RunePotentialStatusList();
            // A null array yields an empty list rather than null.
            if (arr != null)
            {
                ret.List.AddRange(arr.Select((o, i) => {
                    var status = new RunePotentialStatus();
                    // ElementAt(i) fetches the same element as o; each element must be a
                    // Dictionary<string, object>, or the cast throws.
                    var dict = (Dictionary<string, object>)arr.ElementAt(i);

                    // Values go through ToString before int.Parse, so a boxed number and numeric
                    // text both work: 12 or "12" give 12. A missing key throws
                    // KeyNotFoundException, and non-integer text throws FormatException.
                    status.runeId = int.Parse(dict["rune_id"].ToString());
                    status.weightMax = int.Parse(dict["weight_max"].ToString());
                    status.weightMin = int.Parse(dict["weight_min"].ToString());

                    return status;
                }));
            }
            return ret;
        }
    }

    [System.Serializable]
    public class StringRuneMaterialStatusArrayDictionary : ScriptableDictionary<string, RuneMaterialStatusList> { }
}
