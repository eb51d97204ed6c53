namespace Game
{
    // the input that triggers a skill; the name also builds its localization key "ui_" + name.ToLower()
    public enum ESkillTrigger
    {
        SelfClick,
        ShortAttack,
        GroundClick,
        EnemySlash,
        GroundSlash,
        EnemyClick,
        Hold,
        PlayerDash
    }
}
