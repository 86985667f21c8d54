/*
 * Drag and drop container for synthesis holding a text label and an effect sprite; the effect is
 * hidden in Awake before the base setup runs.
 */
using Sy.Util;
using App.View.Common;
using UnityEngine;

namespace App.View.Status {
    public class SynthesizeDragDropContainer : NGUI.NGUIUIDragDropContainer {

        [SerializeField]
        private TextView content;

        public SpriteView effect;

        public override void Awake() {
            effect.gameObject.SetActive(false);
            base.Awake();
        }

        public void SetContent(string text) {
            content.text = text;
        }
    }
}
