/*
 * Accessory choices for a menu item. Default is zero and is distinct from an explicit None.
 */
namespace Gandalf
{
    public enum MenuItemAccessoryType
    {
        Default,
        None,
        NavigationArrow
    }
}
