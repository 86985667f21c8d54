/*
 * List row for a tip: UpdateWidget reads the passed model as ModuleTips and copies its texture
 * into the texture view and its text into the label, setting no other state.
 */
using UnityEngine;
using Sy.Util;
using App;
using App.Util;
using App.Model;
using App.Model.Master;
using App.Model.Artifact;
using App.Model.Quest;
using App.Model.Users;
using App.View;
using App.View.Actor;
using App.View.Common;
using App.Controller;
using App.Controller.Gacha;
using App.Controller.Quest;
using UnityEngine.Serialization;

namespace App.View.Tips {
    public class TipsListChildView : ListViewBase {
        [SerializeField]
        private TextureView texture;

        [SerializeField]
        private TextView tips;
        public override void UpdateWidget(ModelBase model) {

            var data = model as ModuleTips;
            texture.mainTexture = data.texture;
            tips.text = data.text;
        }
    }
}
