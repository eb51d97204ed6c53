namespace Game
{
    // Born: a unit's innate buff, kept on ClearBuff and on death
    public enum EBuffType
    {
        Normal,
        Born
    }
}
