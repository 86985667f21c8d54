/*
 * A ScriptableObject asset, loaded from Resources on first use, maps the font, size, colour and
 * effect enums to configured values. Each static getter goes through Instance and does a linear
 * Find over a list edited in the inspector, returning the first entry whose name matches the enum.
 * Every enum value that is looked up needs an entry. If one is missing, Find returns null, and the
 * getters that read a member of the result throw. GetFont is the exception for FontName.Default:
 * once LoadDefaultFont has finished, it returns the font loaded at runtime instead of the asset's
 * entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace App.View.Common
{
	///////////////////////////////////////////////////////////////////////
	// public calsses.
	///////////////////////////////////////////////////////////////////////
	public class TextViewSetting : ScriptableObject
	{
		///////////////////////////////////////////////////////////////////
		// enums.
		///////////////////////////////////////////////////////////////////
		public enum FontName
		{
			Default,
			Damage,
			Gacha
		}

		public static UnityEngine.Object GetFont (FontName fontName)
		{
			// DefaultFont is set only by LoadDefaultFont's callback, so calls made before that
			// coroutine finishes fall through to the asset's Default entry.
			if (fontName == FontName.Default && DefaultFont != null) {
				return DefaultFont;
			}
			
			return TextViewSetting.Instance.fontNames.Find (a => a.name == fontName).font;
		}
		
		public static int GetFontSize (FontSize fontSize)
		{
			return TextViewSetting.Instance.fontSizes.Find (a => a.name == fontSize).size;
		}
		
		public static Color GetFontColor (FontColor fontColor)
		{
			return TextViewSetting.Instance.fontColors.Find (a => a.name == fontColor).color;
		}
		
		public static Color GetEffectColor (EffectColor effectColor)
		{
			return TextViewSetting.Instance.effectColors.Find (a => a.name == effectColor).color;
		}
		
		public static EffectPresetSetting GetEffectPreset (EffectPreset preset)
		{
			// Returns the entry object itself, which is null when no preset matches; unlike the
			// other getters, it reads no member, so it does not throw.
			return TextViewSetting.Instance.effectPresets.Find (a => a.name == preset);
		}

		///////////////////////////////////////////////////////////////////
		// fields.
		///////////////////////////////////////////////////////////////////
		public List<FontNameSetting> fontNames;
		public List<FontColorSetting> fontColors;
		public List<FontSizeSetting> fontSizes;
		public List<EffectColorSetting> effectColors;
		public List<EffectPresetSetting> effectPresets;

		/// <summary>
		/// The path is relative to a Resources folder and has no extension, as Resources.Load
		/// expects.
		/// </summary>
		private const string PATH = "fonts/TextViewSetting";
		
		///////////////////////////////////////////////////////////////////
		// accessors.
		///////////////////////////////////////////////////////////////////
		private static TextViewSetting instance_;

		public static TextViewSetting Instance {
			get {
				// The asset is cached after the first successful load; while it can't be found,
				// `as` yields null and every access tries again.
				if (TextViewSetting.instance_ == null) {
					TextViewSetting.instance_ = Resources.Load (PATH) as TextViewSetting;
				}
				return TextViewSetting.instance_;
			}
		}

		///////////////////////////////////////////////////////////////////
		// functions.
		///////////////////////////////////////////////////////////////////
		static UnityEngine.Object DefaultFont { get; set; }
		
		/// <summary>
		/// The font is only loaded if the caller yields on or starts this coroutine; it requests
		/// the font path, then loads the Font bundle and stores the object named DEFAULT_FONT.
		/// </summary>
		public static System.Collections.IEnumerator LoadDefaultFont ()
		{
			const string DEFAULT_FONT = "fot-newrodinpro-b";

			string path = BattleServer.Shared.Util.Util.PathCombine (AssetBundleTable.BundleName.Font, DEFAULT_FONT);

			// The font path is registered with the font slot before the bundle load below is
			// started.
			SySingleton<SyResourcesSlot>.Instance.Font.Request (path);

			yield return App.Util.CoroutineWrapper.BeginCoroutine (Sy.Util.SyResources.Load (AssetBundleTable.BundleName.Font, false,
			                                                                          handle => {
				DefaultFont = handle.GetObject (DEFAULT_FONT);
			}));
		}// LoadDefaultFont().
		
		///////////////////////////////////////////////////////////////////
		// public calsses.
		///////////////////////////////////////////////////////////////////
		[System.Serializable]
		public class FontNameSetting
		{
			public FontName name;
			public UnityEngine.Object font;
		}
		
		[System.Serializable]
		public class FontColorSetting
		{
			public FontColor name;
			public Color color = Color.white;
		}
		
		[System.Serializable]
		public class FontSizeSetting
		{
			public FontSize name;
			public int size;
		}
		
		[System.Serializable]
		public class EffectColorSetting
		{
			public EffectColor name;
			public Color color = Color.black;
		}
		
		[System.Serializable]
		public class EffectPresetSetting
		{
			public EffectPreset name;
			public EffectColor effectColor;
			public UILabel.Effect effect = UILabel.Effect.Shadow;
			/// <summary>
			/// Both distances start at zero, so a new preset draws its effect with no offset until
			/// it is edited.
			/// </summary>
			public Vector2 outlineDistance = Vector2.zero;
			public Vector2 shadowDistance = Vector2.zero;
		}
		
		///////////////////////////////////////////////////////////////////
		// enums.
		///////////////////////////////////////////////////////////////////
		public enum FontSize
		{
			/// <summary>
			/// Unity stores enum fields as their integer value, so inserting or reordering members
			/// here changes which entry existing asset data points to.
			/// </summary>
			Medium,
			Small,		// from server.
			ExtraSmall,
			ExtraSuperSmall,
			Large,
			ExtraLarge,
			ExtraSuperLarge,
			BattleTelop,
			BattleLevel,
			BattleSmall,
		}
		
		public enum FontColor
		{
			White,       // server.
			LightYellow,
			LemonChiffon,
			Yellow,
			LightGreen,
			DarkGray,
			Green,
			CadetBlue,
			DimGray,
			Gray,
			// 招集系.
			Red,
			LightPurple,
			GaugeRed,
			GaugeOrange1,
			GaugeOrange2,
			// ダンジョンマップ.
			MediumPurple,
			Red2,
			DarkPink,
			Black,
			LightRed,
			BrownDark,
			BlackDisabled,
			DarkBlue,
			Orange,
		}

		public enum EffectColor
		{
			Default,
			DarkOrange,
			DarkBlue,
			DarkPurple,
		}
		
		public enum EffectPreset
		{
			Plane1,			// plane.
			Shadow1,		// 3-2.
			Shadow2,		// 3-6.
			Outline1,		// 9-1.
			Outline2,		// 9-14, 18-7.
			ShadowOutline1, // 5-1.
			ShadowOutline2,	// 14-1.
			Outline3,		// 9-3.
			Outline4,		// 9-4.
			Outline5,		// 9-8.
		}
	}// TextViewSetting
}// namespace App.View.Common
