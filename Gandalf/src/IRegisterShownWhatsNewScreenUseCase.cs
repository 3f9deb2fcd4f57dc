/*
 * One synchronous Execute that takes nothing and returns nothing.
 */
namespace Gandalf
{
    public interface IRegisterShownWhatsNewScreenUseCase
    {
        void Execute();
    }
}
