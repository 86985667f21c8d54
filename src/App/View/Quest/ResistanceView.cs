/*
 * Shows one resistance entry. Elemental types get an icon and a localized name, while every other
 * type, and any entry whose name is hidden, shows plain text in a separate label. CanAdd lets
 * callers skip types that have no localization entry.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Model;
using App.View.Common;
using BattleServer.Shared.Model;


namespace App.View.Quest
{
	/// <summary>
	/// 属性耐性表示用
	/// </summary>
	public class ResistanceView : MonoBehaviour
	{
        /// <summary>
        /// Unityの編集画面上でアサイン
        /// </summary>
		[SerializeField]
        private UISprite elementSprite;  // 属性スプライト

        /// <summary>
        /// Unityの編集画面上でアサイン
        /// </summary>
        [SerializeField]
		private TextView elementName;    // 属性名

        /// <summary>
        /// Unityの編集画面上でアサイン
        /// </summary>
        [SerializeField]
        private TextView name; 			// 非属性

		/// <summary>
		/// スプライト名のディクショナリ
		/// </summary>
        private static Dictionary<StatusType, string> spriteNames = new Dictionary<StatusType, string>
        {
			{StatusType.ResFire,  "icon_element_a_01"},
			{StatusType.ResWater, "icon_element_a_06"},
			{StatusType.ResEarth, "icon_element_a_05"},
			{StatusType.ResWind,  "icon_element_a_04"},
			{StatusType.ResCold,  "icon_element_a_02"},
			{StatusType.ResThunder, "icon_element_a_03"},
			{StatusType.ResLight, "icon_element_a_07"},
			{StatusType.ResDark,  "icon_element_a_08"},
        };

        #region public メソッド

        /// <summary>
        /// セットアップ
        /// </summary>
        public void Setup(StatusType type, bool appearName)
		{
			// If any inspector reference is unassigned, the method returns without changing
			// anything.
			if (elementSprite == null || elementName == null || name == null)
				return;
				
            string key = Resistance.GetLocalizationKey(type);
            string text = Localization.Get(key);
            // When the name is hidden, the entry shows "?" instead of the localized text.
            if (!appearName)
                text = "?";

            // A hidden element takes the text-only branch, so its icon is not shown either.
            if (Resistance.IsElement(type) && appearName) // 属性のみ
            {
                // アクティブ
				elementSprite.gameObject.SetActive(true);
                elementName.gameObject.SetActive(true);
                name.gameObject.SetActive(false);

				// Every type for which IsElement is true needs an entry in spriteNames for this
				// lookup.
				string sprite = spriteNames[type];
				elementSprite.spriteName = sprite;
				elementName.text = text;
            }
            else // 他は全て名前のみ表示
            {
				elementSprite.gameObject.SetActive(false);
                elementName.gameObject.SetActive(false);
                name.gameObject.SetActive(true);

				name.text = text;
            }
		}

		public static bool CanAdd(StatusType type)
		{
            string key = Resistance.GetLocalizationKey(type);
			// Returns true only when the type's localization key exists.
			return Localization.Exists(key);
		}

		#endregion // public メソッド
	}
}
