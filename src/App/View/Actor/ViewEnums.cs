namespace App.View.Actor
{
    /// <summary>
    /// Action ids of a character on the field (ActorMonster registers one state per value). They
    /// lie outside the other action ids (stand 1, 5, 6, 700, motions 1000 and up).
    /// </summary>
    public enum FieldActiveCharacterViewStatus
    {
        BattleAppearFirstHalf = 100,
        BattleAppearSecondHalf,
        BattleDisappearFirstHalf,
        BattleDisappearSecondHalf,
        BattleDamageFirstHalf,
        BattleDamageSecondHalf,
        Escape,
        AnimaAppearFirstHalf,
    }

    /// <summary>
    /// Avatar motion ids passed to ActorController.ChangeAction(int), so they are int constants.
    /// </summary>
    public static class BodyMotionType
    {
        /// <summary>
        /// The avatar's reply when tapped in the lobby: a lobby motion that returns to the lobby
        /// stand (10000) when it ends.
        /// </summary>
        public const int FriendlyAction = 10001;
    }
}
