using System;

namespace CyveZo.App.Tracking.Gandalf.Extensions
{
    /// <summary>
    /// Parts of a view that wait to be refreshed; set together and cleared one at a time.
    /// </summary>
    [Flags]
    public enum DirtyFlag
    {
        Full = 1,
        SelectedProgram = 2,
        ResetCanExecuteChanged = 4,
    }
}
