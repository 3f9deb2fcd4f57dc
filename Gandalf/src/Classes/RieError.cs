/*
 * Names which side an error concerns and whether its state is known, fine or not.
 */
namespace Gandalf.Classes
{
    public enum RieErrorSide
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3
    }

    public enum RieErrorState
    {
        Unknown = 0,
        Ok = 1,
        NotOk = 2
    }
}
