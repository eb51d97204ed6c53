namespace Game
{
    // Normal is the stage mode (a stage of the level list)
    public enum EBattleMode
    {
        /// <summary>
        /// None is the first member, so it is the default value of an EBattleMode field.
        /// </summary>
        None,
        Normal,
        Continue,
        Practice,
        Single,
        Challenge
    }
}
