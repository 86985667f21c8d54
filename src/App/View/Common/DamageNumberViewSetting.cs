/*
 * Supplies the top and bottom gradient colours for damage numbers, chosen by damage command type,
 * from one settings asset that is loaded from Resources on first access and then cached.
 */
using System;
using System.Collections.Generic;
using BattleServer.Shared.Model;
using UnityEngine;

namespace App.View.Common
{
    public class DamageNumberViewSetting : ScriptableObject
    {
        private const string PATH = "fonts/DamageNumberViewSetting";
        private static DamageNumberViewSetting instance_;
        public static DamageNumberViewSetting Instance
        {
            get
            {
                if(instance_ == null)
                {
                    // If no asset of this type exists at PATH, instance_ stays null and the load
                    // is tried again on the next access.
                    instance_ = Resources.Load(PATH)as DamageNumberViewSetting;
                }
                return instance_;
            }
        }

        [System.Serializable]
        class CommandTypeToGradientColor
        {
            public DamageCommandType type;
            public Color topColor = Color.white;
            public Color bottomColor = Color.white;
        }

        [SerializeField]
        private List<CommandTypeToGradientColor> commandTypeToGradient;

        public static Color GetTopGradientColor(DamageCommandType type)
        {
            // Find returns the first entry whose type matches, so each damage type looked up here
            // needs an entry in commandTypeToGradient.
            return Instance.commandTypeToGradient.Find(a => a.type == type).topColor;
        }

        public static Color GetBottomGradientColor(DamageCommandType type)
        {
            return Instance.commandTypeToGradient.Find(a => a.type == type).bottomColor;
        }
    }
}
