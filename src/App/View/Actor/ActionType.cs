namespace App.View.Actor
{
    /// <summary>
    /// Stand motions of an avatar shown outside battle, as action ids for
    /// ActorController.ChangeAction(int).
    /// </summary>
    public static class ActionType
    {
        /// <summary>
        /// The stand an avatar keeps while nobody touches it (ActorCommon's MenuIdle).
        /// </summary>
        public const int stand_rndA = (int)ActorCommon.ActionType.MenuIdle;
    }
}
