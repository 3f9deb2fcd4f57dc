/*
 * Read-only flags that tell whether the app is active and whether it is focused.
 */
namespace Model.Managers
{
    public interface IAppState
    {
        bool IsAppActive
        {
            get;
        }

        bool IsAppFocused
        {
            get;
        }
    }
}
