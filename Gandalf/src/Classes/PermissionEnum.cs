/*
 * Lists permission kinds; Location, numbered 1, is the only member.
 */
namespace Gandalf.Classes
{
    public enum PermissionEnum
    {
        Location = 1
    }
}
