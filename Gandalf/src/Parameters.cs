/*
 * Static slot holding one PersonalViewModel, shared by any code in the process.
 */
namespace Gandalf
{
    public static class Parameters
    {
        public static PersonalViewModel ViewModel { get; set; }
    }
}
