/*
 * Instantiates a list of effect prefabs and returns the instances in list order. The first
 * instance goes under the given parent and becomes the parent of every later instance, so all the
 * others are nested beneath it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Common {

    public class EffectList : ScriptableObject {

        [SerializeField]
        List<GameObject> effectList;

        public List<GameObject> Create(Transform parrent) {
            // Parent set & Create effect
            List<GameObject> effectInstances = new List<GameObject>();
            for(int i = 0; i < effectList.Count; i++) {
                var effectInstance = GameObject.Instantiate(effectList[i]) as GameObject;

                // Local position, rotation and scale are read from the new instance and restored
                // after reparenting, so each effect keeps the prefab's local offsets relative to
                // its new parent.
                Vector3 position = effectInstance.transform.localPosition;
                Quaternion rotation = effectInstance.transform.localRotation;
                Vector3 scale = effectInstance.transform.localScale;

                effectInstance.transform.parent = parrent;
                if(i == 0) {
                    parrent = effectInstance.transform;
                }

                effectInstance.transform.localPosition = position;
                effectInstance.transform.localRotation = rotation;
                effectInstance.transform.localScale = scale;

                effectInstances.Add(effectInstance);
            }
            return effectInstances;
        }
    }
}
