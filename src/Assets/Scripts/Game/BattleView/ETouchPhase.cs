/*
 * Stages of one touch: no touch, just down, held, and lifted.
 */
namespace Game
{
    public enum ETouchPhase
    {
        None,
        Began,
        Touching,
        Ended
    }
}
