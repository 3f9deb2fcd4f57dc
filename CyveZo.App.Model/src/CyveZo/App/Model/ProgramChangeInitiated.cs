/*
 * Parameterless callback type with no return value that signals an initiated program change.
 */
namespace CyveZo.App.Model
{
    public delegate void ProgramChangeInitiated();
}
