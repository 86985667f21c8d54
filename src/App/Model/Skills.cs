/*
 * Static helpers that filter skill master lists by category and sort them for command display.
 * Both filters return new lists and leave the input unchanged. SortBy reorders the input list
 * itself.
 */
using System;
using System.Collections.Generic;

using BattleServer.Shared.Logic;



namespace App.Model
{
    public class Skills : ModelBase
    {
        public enum SortType
        {
            Command = 0
            
        }

        public static List<Master.Skill> Filter(List<Master.Skill> ss, Master.Skill.Category filterCategory)
        {
            return ss.FindAll(a => a.category == filterCategory);
        }

        /// <summary>
        /// Compares the enum's name string exactly, so the category string must match the case of
        /// the enum member.
        /// </summary>
        public static List<Master.Skill> Filter(List<Master.Skill> ss, string filterCategory)
        {
			return ss.FindAll(a => a.category.ToString() == filterCategory);
        }

        /// <summary>
        /// Orders by item flag, then MP, then id in a single comparison. The list is sorted in
        /// place and also returned.
        /// </summary>
        public static List<Master.Skill> SortBy(List<Master.Skill> ss, SortType sort)
        {
            switch (sort)
            {
                case SortType.Command:
                    // Non-items come before items, then lower MP comes first, then lower id. For
                    // example, with a.mp=10 and b.mp=5 and neither an item, the comparer returns
                    // 5, so b sorts first.
                    ss.Sort((a, b) =>
                    {
                        int c = (a.isItem ? 1 : 0) - (b.isItem ? 1 : 0);
                        if (c != 0) return c;
                        c = a.mp - b.mp;
                        if (c != 0) return c;
                        return a.id - b.id;
                    });
                    break;
            }
            return ss;
        }
    }
}
