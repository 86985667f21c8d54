/*
 * Works out how many paid draws the user's orb balance allows, and draws random presentation
 * effects for a gacha result by rarity. The draw tables come from a GachaAnimationLot resource
 * that is loaded on first use and cached in a static field. Most effect pickers expand each
 * weighted entry into as many list copies as its lot value and then pick a uniform index. Lens and
 * pigeon are instead single chance checks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace App
{
    public class Gacha : SySingleton<Gacha>
    {
        public const string MODE_PAY = "pay";
        public const string MODE_PAYLUMP = "paylump";
        public const string MODE_LIMITED = "limited";
        private const int MAX_LOT_NUM = 10;
        private const int PAY_GACHA_PRICE = 100;
        /// <summary>
        /// Backing cache for the animation lot table. If Resources.Load returns null, the field
        /// stays null and the load is tried again on the next access.
        /// </summary>
        private static Model.GachaAnimationLot gachaAnimationLot_ = null;
        private static Model.GachaAnimationLot gachaAnimationLot
        {
            get
            {
                if (gachaAnimationLot_ == null)
                {
                    gachaAnimationLot_ = Resources.Load("Gacha/GachaAnimationLot", typeof(Model.GachaAnimationLot)) as Model.GachaAnimationLot;
                }
                return gachaAnimationLot_;
            }
        }

        public List<Model.Feature.Gacha> gachas;
        protected Model.User User
        {
            get { return Global.UserService.OwnUser; }
        }

        public static string GetTicketName(Model.Master.Feature gacha)
        {
            return string.Format(Localization.Get("GachaTicket"), gacha.title);
        }

        public int GetPayLumpGachaNum
        {
            get
            {
                // Draws affordable at 100 orbs each, capped at MAX_LOT_NUM: 350 orbs gives 3, and
                // 1500 gives 10.
                var n = (int)Mathf.Floor(User.orb / PAY_GACHA_PRICE);
                if (n > MAX_LOT_NUM) n = MAX_LOT_NUM;

                return n;
            }
        }

        /// <summary>
        /// A lump purchase needs at least 2 affordable draws, that is 200 orbs. This reads through
        /// the singleton instance, not this object.
        /// </summary>
        public bool CanPayLumpGacha
        {
            get
            {
                return SySingleton<Gacha>.Instance.GetPayLumpGachaNum >= 2;
            }
        }

        public bool CanPayGacha
        {
            get
            {
                return SySingleton<Gacha>.Instance.GetPayLumpGachaNum >= 1;
            }
        }

        // 演出用抽選
        public static cEffectorAnimationGacha.TimeZone GetTimeZone(int rarity)
        {
            // The rarity must have an entry, or Find returns null and .lots throws. With lots A=3
            // and B=1, the list becomes [A,A,A,B], so A is chosen 3 times in 4. If every lot is 0,
            // the list is empty and indexing throws.
            var lots = gachaAnimationLot.timeZones.Find(a => a.rarity == rarity).lots;
            List<cEffectorAnimationGacha.TimeZone> timeZoneLots = new List<cEffectorAnimationGacha.TimeZone>();
            foreach (var lot in lots)
            {
                for (var point = 1; point <= lot.lot; point++)
                {
                    timeZoneLots.Add(lot.timeZone);
                }
            }
            return timeZoneLots[new System.Random().Next(timeZoneLots.Count)];
        }

        public static bool GetLens(int rarity)
        {
            var point = gachaAnimationLot.lenses.Find(a => a.rarity == rarity).lot; ;
            // Next(1, 100) returns 1 to 99, so a lot of 30 succeeds on 30 of 99 draws. A lot of 99
            // or more always succeeds, and 0 or less never does.
            return point >= new System.Random().Next(1, PAY_GACHA_PRICE);
        }

        public static bool GetPigeon(int rarity)
        {
            var point = gachaAnimationLot.pigeons.Find(a => a.rarity == rarity).lot; ;
            // Same chance check as GetLens, using the pigeon table.
            return point >= new System.Random().Next(1, PAY_GACHA_PRICE);
        }

        public static cEffectorGachaAccessaryController.Karasu GetKarasu(int rarity, bool pigeon)
        {
            // A pigeon result excludes the karasu and skips the draw entirely.
            if (pigeon) return cEffectorGachaAccessaryController.Karasu.Nothing;

            var lots = gachaAnimationLot.karasus.Find(a => a.rarity == rarity).lots;
            List<cEffectorGachaAccessaryController.Karasu> karasuLots = new List<cEffectorGachaAccessaryController.Karasu>();
            foreach (var lot in lots)
            {
                for (var point = 1; point <= lot.lot; point++)
                {
                    karasuLots.Add(lot.karasu);
                }
            }
            return karasuLots[new System.Random().Next(karasuLots.Count)];

        }

        public static cEffectorGachaAccessaryController.ShootingStar GetShootingStar(int rarity)
        {
            // Same weighted expansion as GetTimeZone, using the shooting star table.
            var lots = gachaAnimationLot.shootingStars.Find(a => a.rarity == rarity).lots;
            List<cEffectorGachaAccessaryController.ShootingStar> shootingstarLots = new List<cEffectorGachaAccessaryController.ShootingStar>();
            foreach (var lot in lots)
            {
                for (var point = 1; point <= lot.lot; point++)
                {
                    shootingstarLots.Add(lot.shootingStar);
                }
            }
            return shootingstarLots[new System.Random().Next(shootingstarLots.Count)];
        }

        public static cEffectorGachaAccessaryController.StarKira GetStarLight(int rarity)
        {
            // Same weighted expansion, using the star light table.
            var lots = gachaAnimationLot.starLights.Find(a => a.rarity == rarity).lots;
            List<cEffectorGachaAccessaryController.StarKira> starKiraLots = new List<cEffectorGachaAccessaryController.StarKira>();
            foreach (var lot in lots)
            {
                for (var point = 1; point <= lot.lot; point++)
                {
                    starKiraLots.Add(lot.starLight);
                }
            }
            return starKiraLots[new System.Random().Next(starKiraLots.Count)];
        }

        public static cEffectorGachaAccessaryController.Moon GetMoon(int rarity)
        {
            // Same weighted expansion, using the moon table.
            var lots = gachaAnimationLot.moons.Find(a => a.rarity == rarity).lots;
            List<cEffectorGachaAccessaryController.Moon> moonKiraLots = new List<cEffectorGachaAccessaryController.Moon>();
            foreach (var lot in lots)
            {
                for (var point = 1; point <= lot.lot; point++)
                {
                    moonKiraLots.Add(lot.moon);
                }
            }
            return moonKiraLots[new System.Random().Next(moonKiraLots.Count)];
        }
    }

}
