/*
 * Draws an avatar face icon from NGUI sprites. UpdateView reads the bound avatar and an optional
 * flipped flag, UpdateWidget takes sprite names and colours from the avatar's part and colour
 * masters, and Flip mirrors the transform. The pupil, white and eyebrow sprites share one eye name
 * with different prefixes, and every hair shadow reuses the hair sprite name.
 */
using System.Collections.Generic;
using App.Model;
using App.Util;
using UnityEngine;

namespace App.View.Common
{
	/// <summary>
	/// NGUI avatar icon: skin, hair, eyes, eyebrows, mouth and hair shadows drawn from the avatar's masters.
	/// </summary>
	public class AvatarIconView : ViewBase
	{
		public UISprite spriteSkin;
		public UISprite spriteHair;
		public UISprite spriteMouth;
		public UISprite spritePewters;
		public UISprite spriteEyes;
		public UISprite spriteEyeblows;
		public UISprite spriteCheek;
		public UISprite[] listSpriteShadow;

		/// <summary>
		/// Skin tint per avatar.gender value, multiplied into the skin colour.
		/// </summary>
		public static Dictionary<int, Color> SkinBaseColor = new Dictionary<int, Color>
		{
			{1, new Color(1f, 0.8352941f, 0.7137255f)},
			{2, new Color(1f, 0.8745098f, 0.78039217f)},
		};

		public override void UpdateView ()
		{
			// With no avatar bound, nothing is redrawn or flipped.
			App.Model.Avatar model = GetByPath ("avatar") as App.Model.Avatar;
			if (model == null) {
				return;
			}
			UpdateWidget (model);
			// Any non-bool value leaves the current mirroring as it is.
			object objFlipped = GetByPath ("flipped");
			if (objFlipped is bool) {
				Flip ((bool)objFlipped);
			}
		}

		public virtual void UpdateWidget (ModelBase model)
		{
			App.Model.Avatar avatar = model as App.Model.Avatar;
			if (avatar == null) {
				return;
			}

			// Skin uses one fixed sprite; the avatar's skin shows only through the tint set below.
			spriteSkin.spriteName = "base_skin";
			spriteSkin.MakePixelPerfect ();

			string hairSpriteName = avatar.GetHairMaster ().GetSpriteName ();
			spriteHair.spriteName = hairSpriteName;
			spriteHair.MakePixelPerfect ();

			string eyeSpriteName = avatar.GetEyeMaster ().GetSpriteName ();
			spriteEyes.spriteName = "pupil_" + eyeSpriteName;
			spriteEyes.MakePixelPerfect ();
			spritePewters.spriteName = "white_" + eyeSpriteName;
			spritePewters.MakePixelPerfect ();
			spriteEyeblows.spriteName = "eyebrow_" + eyeSpriteName;
			spriteEyeblows.MakePixelPerfect ();

			spriteMouth.spriteName = avatar.GetMouthMaster ().GetSpriteName ();
			spriteMouth.MakePixelPerfect ();

			// The cheek is optional and shown only for gender 2.
			if (spriteCheek != null) {
				spriteCheek.gameObject.SetActive (avatar.gender == 2);
			}

			foreach (UISprite hairShadow in listSpriteShadow)
			{
				hairShadow.spriteName = hairSpriteName;
				hairShadow.MakePixelPerfect ();
			}

			// Colours multiply per channel, so the gender tint only darkens the master colour; a
			// gender missing from SkinBaseColor throws KeyNotFoundException.
			spriteSkin.color = UnityUtil.ConvertToColor (avatar.GetSkinColorMaster ().color) * SkinBaseColor[avatar.gender];
			spriteHair.color = UnityUtil.ConvertToColor (avatar.GetHairColorMaster ().color);
			spriteEyes.color = UnityUtil.ConvertToColor (avatar.GetEyeColorMaster ().color);
			// Eyebrows take the hair colour master.
			spriteEyeblows.color = UnityUtil.ConvertToColor (avatar.GetHairColorMaster ().color);
		}

		/// <summary>
		/// Mirrors the whole icon horizontally (true) or restores it (false).
		/// </summary>
		public void Flip (bool flipped)
		{
			Vector3 scale = transform.localScale;
			// The absolute value keeps the size, so repeated calls don't toggle: an x scale of 2
			// becomes -2 and stays -2.
			scale.x = flipped ? -Mathf.Abs (scale.x) : Mathf.Abs (scale.x);
			transform.localScale = scale;
		}
	}
}
