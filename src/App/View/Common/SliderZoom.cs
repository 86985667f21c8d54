/*
 * Scales this object linearly between minScale and maxScale as the slider moves, e.g. min 1, max 3
 * and value 0.5 give 2 on each axis. The range is stored once in Awake, so later edits to the
 * limits are not reflected in it.
 */
using UnityEngine;

namespace App.View.Common
{
    public class SliderZoom : MonoBehaviour
    {
        public UISlider slider;
        public Vector3 minScale = Vector3.zero;
        public Vector3 maxScale = Vector3.zero;
        Vector3 zoomAmount = Vector3.zero;

        void Awake()
        {
            EventDelegate.Add(slider.onChange, new EventDelegate.Callback(OnSliderChange));
            zoomAmount = (maxScale - minScale);
        }

        void OnSliderChange()
        {
            float x = Mathf.Clamp(minScale.x + zoomAmount.x * slider.value, minScale.x, maxScale.x);
            float y = Mathf.Clamp(minScale.y + zoomAmount.y * slider.value, minScale.y, maxScale.y);
            float z = Mathf.Clamp(minScale.z + zoomAmount.z * slider.value, minScale.z, maxScale.z);

            transform.localScale = Vector3.Slerp(transform.localScale, new Vector3(x, y, z), 1.0f);
        }
    }
}
