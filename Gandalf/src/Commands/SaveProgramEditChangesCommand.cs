/*
 * Saves the edits made in an EditProgramViewModel. Saving happens only when the model is non-null,
 * has changes and is valid. ExecuteImpl checks that same condition again before saving. Any
 * exception from SaveChanges is reported through the LogManager at error level and is not
 * rethrown.
 */
namespace Gandalf.Commands
{
    using System;
    using System.Threading.Tasks;
    using Common;
    using global::Common;
    using global::Common.ErrorHandling;
    using MvvmCross.Core.ViewModels;
    using ViewModels;

    /// <summary>
    /// Saves the program name and resets the HI back to the program.
    /// Command is for the EditProgramViewModel.
    /// </summary>
    public class SaveProgramEditChangesCommand : AbstractCommand<EditProgramViewModel>
    {
        /// <inheritdoc />
        protected override bool CanExecuteImpl(EditProgramViewModel model)
        {
            // The && operators short-circuit, so a null model never reaches HasChanges or IsValid.
            return model is not null
                && model.HasChanges()
                && model.IsValid();
        }

        /// <inheritdoc />
        protected override void ExecuteImpl(EditProgramViewModel model)
        {
            // Guards against an Execute call that arrives while the model has no changes or is
            // invalid.
            if (!this.CanExecuteImpl(model))
            {
                return;
            }

            try
            {
                model.SaveChanges();
            }
            catch (Exception e)
            {
                var logmanager = GetLogManager();
                logmanager.PresentException(e, MessageLevel.Error, LogSource.EditProgram);
            }
        }

        private static LogManager GetLogManager()
        {
            Task<LogManager> logManagerTask = Singleton.Get<LogManager>();
            // Wait blocks the calling thread until the LogManager singleton task has completed.
            logManagerTask.Wait();
            return logManagerTask.Result;
        }
    }
}
