/*
 * Carries one damage or heal result for display or transmission; a dodge replaces the given
 * command type with a miss type that depends on whether the owner was involved.
 */
namespace BattleServer.Shared.Model
{
    public class BattleDamageParam
    {
        public int amount;
        public int value;
        public bool ownAttack;
        public bool ownDamage;
        public bool critical;
        public DamageCommandType type;
        public float weakMagfication = 1f;

        public BattleDamageParam(int amount, int value, bool ownAttack, bool ownDamage, bool critical, bool dodge, float weakMagnification, DamageCommandType type)
        {
            this.amount = amount;
            this.value = value;
            this.ownAttack = ownAttack;
            this.ownDamage = ownDamage;
            this.critical = critical;
            this.weakMagfication = weakMagnification;
            if (dodge)
            {
                // If the owner attacked or was hit, the miss is MissOwner; otherwise it is
                // MissOther.
                this.type = ownAttack || ownDamage ? DamageCommandType.MissOwner : DamageCommandType.MissOther;
            }
            else
            {
                this.type = type;
            }
        }

        public BattleDamageParam(int amount, int value, bool ownAttack, bool ownDamage, bool critical, bool dodge, DamageCommandType type)
            : this(amount, value, ownAttack, ownDamage, critical, dodge, 1f, type)
        {
        }

        /// <summary>
        /// This overload has no dodge handling and leaves weakMagfication at its default of 1.
        /// </summary>
        public BattleDamageParam(int amount, int value, bool ownAttack, bool ownDamage, bool critical, DamageCommandType type)
        {
            this.amount = amount;
            this.value = value;
            this.ownAttack = ownAttack;
            this.ownDamage = ownDamage;
            this.critical = critical;
            this.type = type;
        }
    }
}
