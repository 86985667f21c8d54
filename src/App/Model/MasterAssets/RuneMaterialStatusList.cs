/*
 * Builds a serializable list of rune material entries from raw decoded objects, each a
 * string-keyed dictionary holding item_id and quantity. A null input yields an empty list, not
 * null.
 */
using System;
using System.Linq;
using App.Model;
using App.Model.Master;
using App.Util;

namespace App.Model.MasterAssets
{

    [Serializable]
    public class RuneMaterialStatusList:ScriptableList<RuneMaterialStatus>
    {
        public RuneMaterialStatusList()
        {
        }
        public static RuneMaterialStatusList FromObject(object[] arr)
        {
            RuneMaterialStatusList o = new RuneMaterialStatusList();
            if (arr != null) {
				o.List.AddRange(arr.Select((object value, int num) => {
                    RuneMaterialStatus status = new RuneMaterialStatus();
                    // Indexes arr by position rather than using value. A non-dictionary element
                    // fails the cast, and a missing key or non-numeric text throws. For example,
                    // "12" parses to 12.
                    System.Collections.Generic.Dictionary<string, object> dictionary =  (System.Collections.Generic.Dictionary<string, object>)arr[num];
                    status.itemId = int.Parse(dictionary["item_id"].ToString());
                    status.quantity = int.Parse(dictionary["quantity"].ToString());
                    return status;
                }));
            }
            return o;
        }
    }
}
