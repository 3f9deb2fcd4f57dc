/*
 * Parameterless callback type with no return value that signals a completed program change.
 */
namespace CyveZo.App.Model
{
    public delegate void ProgramChangeCompleted();
}
