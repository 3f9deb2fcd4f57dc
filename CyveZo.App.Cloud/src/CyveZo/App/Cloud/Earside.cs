/*
 * Values start at 1, so default(Earside) has no name; the *Ear members are aliases.
 */
namespace Cloud
{
    public enum Earside
    {
        Left = 1,
        Right = 2,
        Both = 3,
        LeftEar = Left,
        RightEar = Right,
        BothEar = Both
    }
}
