/*
 * Draws an avatar face from stacked sprite layers. UpdateView reads the bound "avatar" value, and
 * UpdateWidget picks sprites and colours from the avatar's master data. One eye sprite name feeds
 * three layers through the prefixes pupil_, white_ and eyebrow_. The hair sprite name is reused
 * for every shadow layer. The eyebrows take the hair colour.
 */
using System.Collections.Generic;
using App.Model;
using App.Util;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Common
{
	public class UGUIAvatarIconView : ViewBase
	{
		[SerializeField]
		private Image_NGUI spriteSkin;
		[SerializeField]
		private Image_NGUI spriteHair;
		[SerializeField]
		private Image_NGUI spriteMouth;
		[SerializeField]
		private Image_NGUI spritePewters;
		[SerializeField]
		private Image_NGUI spriteEyes;
		[SerializeField]
		private Image_NGUI spriteEyeblows;
		[SerializeField]
		private Image_NGUI spriteCheek;
		[SerializeField]
		private Image_NGUI[] listSpriteShadow;

		/// <summary>
		/// Keyed by the avatar's gender value; the skin master colour is multiplied by this tint,
		/// component by component.
		/// </summary>
		public static Dictionary<int, Color> SkinBaseColor = new Dictionary<int, Color>
		{
			{1, new Color(1f, 0.8352941f, 0.7137255f)},
            {2, new Color(1f, 0.8745098f, 0.78039217f)},
		};

		public override void UpdateView ()
		{
			object obj = GetByPath ("avatar");
			// When nothing is bound, or the bound value is not an Avatar, the sprites are left as
			// they are.
			if (obj == null || !(obj is App.Model.Avatar)) {
				return;
			}
			
			App.Model.Avatar model = obj as App.Model.Avatar;
			UpdateWidget (model);
			object objFlipped = GetByPath ("flipped");
			if (objFlipped == null) {
				return;
			}
			
		}

		public virtual void UpdateWidget (ModelBase model)
		{
			App.Model.Avatar avatar = model as App.Model.Avatar;
			if (avatar == null) {
				return;
			}

			spriteSkin.UpdateSprite ("base_skin");
			spriteSkin.MakePixelPerfect ();
			
			string hairSpriteName = avatar.GetHairMaster ().GetSpriteName ();
			spriteHair.UpdateSprite (hairSpriteName);
			spriteHair.MakePixelPerfect ();
			
			string eyeSpriteName = avatar.GetEyeMaster ().GetSpriteName ();
			spriteEyes.UpdateSprite ("pupil_" + eyeSpriteName);
			spriteEyes.MakePixelPerfect ();
			spritePewters.UpdateSprite ("white_" + eyeSpriteName);
			spritePewters.MakePixelPerfect ();
			spriteEyeblows.UpdateSprite ("eyebrow_" + eyeSpriteName);
			spriteEyeblows.MakePixelPerfect ();

			string spriteName = avatar.GetMouthMaster ().GetSpriteName ();
			spriteMouth.UpdateSprite (spriteName);
			spriteMouth.MakePixelPerfect ();
			
			// The cheek layer is shown only when gender equals 2, and MakePixelPerfect still runs
			// on it while it is hidden.
			bool isMale = avatar.gender == 2;
			spriteCheek.gameObject.SetActive (isMale);
			spriteCheek.MakePixelPerfect ();

			foreach (var hairShadow in listSpriteShadow)
			{
				hairShadow.UpdateSprite(hairSpriteName);
				hairShadow.MakePixelPerfect();
			}
			
			// gender must be a key of SkinBaseColor (1 or 2); any other value makes the dictionary
			// indexer throw KeyNotFoundException.
			spriteSkin.color = UnityUtil.ConvertToColor (avatar.GetSkinColorMaster ().color) * SkinBaseColor[avatar.gender];
			spriteHair.color = UnityUtil.ConvertToColor (avatar.GetHairColorMaster ().color);
			spriteEyes.color = UnityUtil.ConvertToColor (avatar.GetEyeColorMaster ().color);
			spriteEyeblows.color = UnityUtil.ConvertToColor (avatar.GetHairColorMaster ().color);
		}

	}
}
