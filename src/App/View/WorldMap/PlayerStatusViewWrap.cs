/*
 * Puts one status slot into one of three states: a filled PlayerStatusView, an empty placeholder
 * or a none placeholder. It fills the view from a helper, from the user's own status, or from an
 * NPC monster.
 */
using App.Model;
using App.View.Battle;
using UnityEngine;

namespace App.View.WorldMap
{

	public class PlayerStatusViewWrap : MonoBehaviour
	{
        [SerializeField]
        private PlayerStatusView playerStatus;
        [SerializeField]
        private GameObject emptyField;
        [SerializeField]
        private GameObject noneField;

        public void Setup(Model.Users.HelperModel userStatus)
        {
            this.playerStatus.gameObject.SetActive(userStatus != null);
            this.emptyField.gameObject.SetActive(userStatus == null);
            this.noneField.gameObject.SetActive(false);

            // A null player shows the empty placeholder and stops here.
            if (userStatus == null)
            {
                return;
            }

            // HP and MP are the first two si values parsed as int, so si needs at least two
            // numeric entries.
            this.playerStatus.Setup(userStatus.nm, new App.Model.Avatar(userStatus.ai), int.Parse(userStatus.si[0].v), int.Parse(userStatus.si[1].v), userStatus.job_id, userStatus.lv);
        }

		public void Setup(Model.Users.UserStatus userStatus)
		{
			this.playerStatus.gameObject.SetActive(userStatus != null);
			this.emptyField.gameObject.SetActive(userStatus == null);
			this.noneField.gameObject.SetActive(false);
			
			if (userStatus == null)
			{
				return;
			}
			
			App.Model.BattleParams battleParams = new App.Model.BattleParams();
			// The own user's HP and MP are computed with BattleParams at the current job's level.
			battleParams.CalcParams(userStatus, userStatus.CurrentJob.level, false);
			this.playerStatus.Setup(userStatus.nickname, userStatus.avatar,battleParams.hp,battleParams.mp, userStatus.job_id, userStatus.CurrentJob.level);
		}

		public void SetupNpc(App.Model.Master.Monster npc)
		{
			this.playerStatus.gameObject.SetActive(true);
			this.emptyField.gameObject.SetActive(false);
			this.noneField.gameObject.SetActive(false);
			// Monster base HP and MP are cast to int, dropping any fraction.
			this.playerStatus.Setup(npc, (int)npc.bs.hp, (int)npc.bs.mp);
		}
        public void SetupNone()
        {
            this.playerStatus.gameObject.SetActive(false);
            this.emptyField.gameObject.SetActive(false);
            this.noneField.gameObject.SetActive(true);
        }
    }
}
