/*
 * Finds which key of allequipment has an artifact id among the values of its inner dictionary,
 * scanning every entry in order. It returns that outer key, or "0" when nothing matches or the map
 * is null. A stopwatch times each successful search and logs it only when it is slower than the
 * slowest one seen so far.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using BattleServer.Shared.UnityWrap;

//装備
namespace App.Model
{
    public class Equipments : ModelBase
    {
        public Dictionary< string , Dictionary< string , int > > allequipment; 
        /// <summary>
        /// The slowest successful search so far; only a longer one is logged, and this value is
        /// then raised to it.
        /// </summary>
        private TimeSpan time = TimeSpan.Zero;
        public Equipments(){}

        public string getEquipmentJobId(int artifactId) 
        {
            var sw = new Stopwatch();

            if (allequipment != null) {

                sw.Start();
                foreach( KeyValuePair<string , Dictionary< string , int >> item in allequipment )
                {
                    bool r = item.Value.ContainsValue(artifactId);
                    if( r == true )
                    {
                        sw.Stop();
                        if( sw.Elapsed.CompareTo(this.time) > 0 )
                        {

                            DebugWrap.Log("@getEquipmentJobId:" + sw.Elapsed, false);
                            this.time = sw.Elapsed;};
                        return item.Key;
                    }
                }
            }

            return "0";
        }
    }

 

}
