/*
 * Shared base for the consent pages. After initialization it builds a light-styled header wizard
 * sized from the flow's step count and a light footer, and uses the header as the wizard status.
 * It also exposes a bottom layout guide height with change notification and an event that asks the
 * view to re-evaluate its size. Its cancel path closes the launcher page and drops this page's
 * references to the flow state.
 */
using System;
using Common;
using Gandalf.ViewModels;

namespace Gandalf.Consent.ViewModels
{
	public abstract class BaseConsentViewModel : ConsentPageViewModel<ConsentFlowManager, ConsentFlow>
	{

		private float _bottomLayoutGuideHeight;

		public BaseConsentViewModel () {}

		protected override void OnInitComplete() {
			base.OnInitComplete();

			Header = CreateHeader();
			Footer = Gandalf.ViewModels.Common.Factories.FooterViewModelFactory.CreateFooter(ColorStyles.Light);
			WizardStatusViewModel = Header;
		}

		private ConsentHeaderWizardViewModel CreateHeader() {
			// Stays 0 when there is no flow state or no consent, so the header is still created,
			// with zero steps, instead of throwing.
			int steps = 0;
			if (StateData != null && StateData.Consent != null) {
				steps = StateData.Consent.Iterator.TotalSteps;
			}

			var header = Gandalf.ViewModels.Common.Factories.WizardStatusViewModelFactory.CreateConsent(steps, "icon_dot_outlined_box_xs", true);
			header.ShowView = false;
			header.ColorStyle = ColorStyles.Light;
			header.Title = new Gandalf.ViewModels.Common.LabelViewModel {
				FontStyle = SharedThemeManager.LightTheme.FontStyles.Title,
				Text = new Classes.StringsIds("ConsentPopupTitle"),
			};
			header.CurrentStep = 0;

			return header;
		}

		public event EventHandler EvaluateViewSize;

		public float BottomLayoutGuideHeight {
			get {
				return this._bottomLayoutGuideHeight;
			} 
			set {
				this._bottomLayoutGuideHeight = value;	
				RaisePropertyChanged( () => BottomLayoutGuideHeight );
			}
		}
		public void EvaluateSize() { EvaluateViewSize?.Raise(this); }


		protected override void CancelFlow() {
			if (StateData == null) {
				base.CancelFlow();
			} else {
				// Close reads StateData.Launcher before the next lines null it, so this order must
				// be kept.
				Close(StateData.Launcher);

				StateDataManager = null;
				StateData.Launcher = null;
				StateData = null;
			}
		}
	}
}
