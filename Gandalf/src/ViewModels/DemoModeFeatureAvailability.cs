/*
 * Shows an informational demo-mode dialog as a startup rule and reports completion once it closes.
 * Execute opens the dialog with CompletionHandler as its close callback, and that handler raises
 * OnCompletion, so subscribers should attach before Execute runs.
 */
using Gandalf.Classes;
using Gandalf.Managers.StartupManager.Rules;
using MvvmCross.Core.ViewModels;
using System;

namespace Gandalf.ViewModels
{
    public class DemoModeFeatureAvailability : MvxViewModel, IRuleShowDialog<bool>
    {
        public void Execute()
        {
            DialogViewModel.ShowDialog(title: new StringsIds("AdvTitleDemo"), message: new StringsIds("AdvDemo"), yOffset: float.NaN, dPlacement: DialogPlacement.NotSet, isChecked: false, completionHandler: CompletionHandler, androidDismiss: true, orientation: GNOrientation.Horizontal, uitestid: UITestIDs.DialogBoxDemoModePricePoint);
        }

		/// <summary>
		/// Always reports true; this dialog only informs and offers no choice.
		/// </summary>
		public event EventHandler<bool> OnCompletion;

		private void CompletionHandler(DialogViewModel viewModel)
		{
			// With no subscriber attached, the completion is dropped and nothing else is notified.
			OnCompletion?.Invoke(this, true);
		}
	}
}
