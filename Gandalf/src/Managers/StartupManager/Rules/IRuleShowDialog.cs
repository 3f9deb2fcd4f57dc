namespace Gandalf.Managers.StartupManager.Rules
{
    /// <summary>
    /// This interface should be implemented if the trigger of the rule is to popup a dialog.
    /// That includes the rules where the first part is to popup a dialog, but something
    /// should be caused by the dialog.
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    public interface IRuleShowDialog<TResult> : IRuleCompletion<TResult>
    {
        /// <summary>
        /// Shows the dialog; the result comes later through OnCompletion, not from this call.
        /// </summary>
        void Execute();
    }
}
