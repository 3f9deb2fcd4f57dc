/*
 * One synchronous Execute that returns a WhatsNewModel.
 */
namespace Gandalf
{
    public interface IGetWhatsNewUseCase
    {

        WhatsNewModel Execute();

    }
}
