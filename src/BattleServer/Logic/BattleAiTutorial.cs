/*
 * Reuses the default AI's skill and target selection but overrides Run with an empty body, so it
 * never acts on a timer.
 */
namespace BattleServer.Logic {
    using System.Collections.Generic;

    public class BattleAiTutorial : BattleAiDefault {
        public BattleAiTutorial(BattleCharacter battleCharacter, List<BattleCharacter> allCharacters) : base(battleCharacter, allCharacters) {
        }

        public override void Run(float deltaTime) {
        }
    }
}
