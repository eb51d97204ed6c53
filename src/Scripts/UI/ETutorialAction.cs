namespace Game
{
    // the gesture GuestureController shows in a tutorial step
    public enum ETutorialAction
    {
        EnemyTap,
        GroundTap,
        Slash,
        Hold,
        PlayerMove,
        PlayerDash
    }
}
