namespace Game
{
    // what the current touch is on: Player is the player's own unit, Party1 another unit of the player's party
    public enum ETouchType
    {
        /// <summary>
        /// None is the first member, so it is the value of an unset ETouchType field.
        /// </summary>
        None,
        Ground,
        Party1,
        Party2,
        Dead,
        Player
    }
}
