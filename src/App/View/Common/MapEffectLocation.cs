/*
 * Resolves the map-wide effect anchor objects for players, enemies and the center. GetLocation
 * builds a lookup from MapLocationType to the serialized objects on first use and caches it, and a
 * boolean overload picks the player or enemy anchor. ArrangeLocationObjects fills any unset anchor
 * by searching the children by name.
 */
using System.Collections.Generic;
using App.Controller.Battle;
using UnityEngine;
using App.Util;

namespace App.View.Common {
    [ExecuteInEditMode]
    public class MapEffectLocation : MonoBehaviour {
        [SerializeField]
        GameObject center;

        [SerializeField]
        GameObject players;

        [SerializeField]
        GameObject enemies;

        /// <summary>
        /// The map captures the anchor references when it is built, so anchors assigned after the
        /// first GetLocation call are not seen.
        /// </summary>
        Dictionary<MapLocationType, GameObject> locationTypeToObject;

        void Awake() {
        }

        /// <summary>
        /// 未設定のエフェクトロケーションを子階層から名前で探して設定します。
        /// </summary>
        void ArrangeLocationObjects() {
            if(this.players == null)
                players = UnityUtil.FindRecursively(this.gameObject, "effect_all_player");
            if(this.enemies == null)
                enemies = UnityUtil.FindRecursively(this.gameObject, "effect_all_enemy");
            if(this.center == null)
                center = UnityUtil.FindRecursively(this.gameObject, "effect_all_center");
        }

        Dictionary<MapLocationType, GameObject> GenerateLocationTypeToObject() {
            return new Dictionary<MapLocationType, GameObject>() {
                { MapLocationType.none, null },
                { MapLocationType.effect_all_player, players },
                { MapLocationType.effect_all_enemy, enemies },
                { MapLocationType.effect_all_center, center }
            };
        }

        public GameObject GetLocation(bool isTargetPlayers) {
            var type = MapLocationType.none;
            // true selects effect_all_player and false selects effect_all_enemy; the center anchor
            // can only be reached through the typed overload.
            if(isTargetPlayers) type = MapLocationType.effect_all_player;
            else type = MapLocationType.effect_all_enemy;
            return GetLocation(type);
        }

        public GameObject GetLocation(MapLocationType type) {
            if(locationTypeToObject == null) {
                locationTypeToObject = GenerateLocationTypeToObject();
            }
            // none returns null, and any value outside the four keys throws KeyNotFoundException.
            return locationTypeToObject[type];
        }
    }
}
