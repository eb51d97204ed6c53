namespace PP
{
    // How particles end: at once, fading out over a time, or by a custom stop event over a time.
    public enum EStopType
    {
        Immediately,
        Smoothly,
        Custom
    }
}
