/*
 * Wraps server-sent user status and privacy data behind convenience properties for currencies, AP,
 * jobs and equipment. Most properties read straight through to status or privacyData, so both must
 * be populated before use. GetCurrentAp projects AP recovery from the last AP timestamp and the
 * client config. ValidateNickname checks input against config limits and returns a localization
 * error key. GetStatus computes battle parameters, temporarily swapping an artifact into the
 * current job's equipment dictionary and restoring the previous slot afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BattleServer.Shared.Logic;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;

using Artifact = App.Model.Artifact;
using Master = App.Model.Master;
using Quest = App.Model.Quest;

namespace App.Model
{
	/// <summary>
	/// Response payload that carries the user together with a quest id, a room id and guild data.
	/// </summary>
	public class ResponseUser
	{
		public User user;
		public int quest_id;
		public string room_id;
		public Guild guild;
	}

    public class User : ModelBase
    {
        public Users.UserStatus status;

        [JsonFx.JsonName(Name = "privacy")]
        public Users.PrivacyData privacyData;

        public ArrivalCounts arrival_counts;

        //通知数
        public int slotsNotify = 0;

        public const string NICKNAME_EMPTY_ERROR = "NicknameEmptyError";
        public const string NICKNAME_HASSPACE_ERROR = "StringHasSpaceError";
        public const string NICKNAME_HASNEWLINE_ERROR = "StringHasNewLineError";
        public const string NICKNAME_LENGTH_ERROR = "NicknameLengthError";
        public const string NICKNAME_SURROGATE_ERROR = "StringSurrogateError";

        public int cid
        {
            get { return status.cid; }
        }

        public int uid
        {
            get { return status.uid; }
        }

        public string nickname
        {
            get { return status.nickname; }
        }

        public string muid
        {
            get { return status.muid; }
        }

        public Artifact.EquipmentStatus equipment
        {
			get { return status.CurrentJob.equipment;  }
        }

        public Dictionary<string, Artifact.Artifact> artifacts
        {
            get { return equipment.artifacts; }
        }

        /// <summary>
        /// Values of 999999999 and above show as "999999999+"; for example, 999999998 prints as is.
        /// </summary>
        public string lupiLabel
        {
            get {
                if(lupi < 999999999){
                    return lupi.ToString();
                }
                return "999999999+";
            }
        }

        public int lupi
        {
            get { return privacyData.lupi; }
            set { privacyData.lupi = value; }
        }

        public string orbLabel
        {
            get { return orb.ToString(); }
        }

        public int orb
        {
            get
            {
                return privacyData.orb;
            }
            set
            {
                privacyData.orb = value;
            }
        }

        /// <summary>
        /// Recovery applies only while stored ap is below ap_max; a stored value at or above the
        /// max is returned unchanged. For example, ap=5, ap_max=20, a recoverApTime of 300 and 1000
        /// seconds elapsed give 1000/300=3, so the result is 8, capped at 20.
        /// </summary>
        public int GetCurrentAp(DateTime now)
        {
            var ap = privacyData.ap;
            if (privacyData.ap < privacyData.ap_max)
            {
                var last = privacyData.last_ap_date;

                var diff = now - last;

                var span = (int)diff.TotalSeconds;
                ap = span / SingleMasterCacher<ConfigCacher, Master.ClientConfig>.Instance().Config.constant.recoverApTime + privacyData.ap;
                if (ap > privacyData.ap_max)
                {
                    ap = privacyData.ap_max;
                }
            }

            return ap;
        }

        public int ap_max
        {
            get { return privacyData.ap_max; }
        }

        public int job_id
        {
            get { return status.job_id; }
            set { status.job_id = value; }
        }

        public int cost
        {
            get { return privacyData.cost; }
        }


        public Avatar avatar
        {
            get { return status.avatar; }
        }

        public Skill[] skills
        {
	        get { return status.CurrentJob.skills; }
        }

        public JobModel CurrentJob
        {
			get { return status.CurrentJob; }
        }
        public JobModel SubCurrentJob
        {
			get { return status.SubCurrentJob; }
        }

        /// <summary>
        /// True when the main job is at max level and a sub job exists that is not.
        /// </summary>
        public bool SubJobIsKansuto
        {
			get { return CurrentJob.isMaxLevel && status.SubCurrentJob != null && !status.SubCurrentJob.isMaxLevel; }
        }

        //入力してある文字完全をチェック
        public static bool ValidateNickname(string text, out string error)
        {
            error = string.Empty;
            if (string.IsNullOrEmpty(text))
            {
                error = NICKNAME_EMPTY_ERROR;
                return false;
            }

            if (BattleServer.Shared.Util.Util.HasSpace(text))
            {
                error = NICKNAME_HASSPACE_ERROR;
                return false;
            }

            if (BattleServer.Shared.Util.Util.HasNewLine(text))
            {
                error = NICKNAME_HASNEWLINE_ERROR;
                return false;
            }

            int min = SingleMasterCacher<ConfigCacher, Master.ClientConfig>.Instance().Config.constant.nickname.min;
            int max = SingleMasterCacher<ConfigCacher, Master.ClientConfig>.Instance().Config.constant.nickname.max;
            if (text.Length < min || text.Length > max)
            {
                error = NICKNAME_LENGTH_ERROR;
                return false;
            }

            if (BattleServer.Shared.Util.Util.IsSurrogate(text))
            {
                error = NICKNAME_SURROGATE_ERROR;
                return false;
            }
            

            return true;
        }

        /// <summary>
        /// With no artifact and no position, or with an artifact that is already equipped, it
        /// computes from the current status. Otherwise the slot keyed by the position name gets the
        /// artifact, or is emptied when only a position is given. The parameters are computed, and
        /// then the previous slot content is restored or removed. The shared equipment dictionary
        /// is changed for the duration of the call.
        /// </summary>
        public BattleParams GetStatus(Artifact.Artifact artifact = null, Master.Artifact.Position targetPosition = Master.Artifact.Position.none)
        {
            BattleParams tempStatus = null;

            // 置き換え対象位置のアイテムを一時的に入れ替える
            if ((artifact == null && targetPosition == Master.Artifact.Position.none) || (artifact != null && artifacts.ContainsValue(artifact)))
            {
                // artifact == null（装備なしステータス） or 装備品が既に装備済みならそのまま算出
                return BattleParams.Create(status);
            }
            else
            {
                var position = artifact != null ? artifact.Master.position.ToString() : targetPosition.ToString();
                var tempItem = artifacts.ContainsKey(position) ? artifacts[position] : null;
                if (artifact == null)
                {
                    artifacts.Remove(position);
                }
                else
                {
                    artifacts[position] = artifact;
                }
                tempStatus = BattleParams.Create(status);
                if (tempItem == null)
                {
                    artifacts.Remove(position);
                }
                else
                {
                    artifacts[position] = tempItem;
                }
            }

            return tempStatus;
        }

        /// <summary>
        /// Sums the levels of all jobs; a total of 30 or less counts as a rookie.
        /// </summary>
        public bool IsRookie()
        {
            return status.jobs.Select(job => job.level).Sum() <= 30;
        }

        /// <summary>
        /// True if any job has reached OPEN_INVITETAB_LEVEL, which is 8.
        /// </summary>
        public bool CanOpenInviteTab()
        {
			return status.jobs.Any(job => job.level >= OPEN_INVITETAB_LEVEL);
        }
        public const int OPEN_INVITETAB_LEVEL = 8;

        public bool CanEquipDualWeapon()
        {
			return status.CanEquipDualWeapon();
        }

        public bool IsEquipDualWeapon()
        {
			return status.IsEquipDualWeapon();
        }
    }
}
