/*
 * Generic base for consent pages, backed by a navigation state manager TManager that holds
 * per-flow state TState keyed by Guid. The static constructor blocks until the consent and
 * persistence manager singletons resolve, and each instance takes its state manager from the Mvx
 * container. Navigation hands a ConsentPageViewModelInitArguments to Init, which looks up the flow
 * state by FlowId and copies Item and State. It then calls OnInitComplete, where subclasses build
 * their header, footer and buttons. The remaining members are button and label factories whose
 * commands close the page, abort and cancel the flow, or navigate onward with the current flow id.
 */
using System;
using Gandalf.ViewModels;
using MvvmCross.Platform;
using Model;
using Persistence;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Common.Logging;
using System.Collections.ObjectModel;

namespace Gandalf.Consent.ViewModels
{
	/// <summary>
	/// Carried between consent pages. FlowId selects the shared flow state, and Guid.Empty means no
	/// existing flow.
	/// </summary>
	public class ConsentPageViewModelInitArguments 
	{
		public Guid FlowId { get; set; }
		public String RfxId { get; set; }
		public Model.Consent.ConsentState State { get; set; }
		public int Item { get; set; }
	}

	public abstract class ConsentPageViewModel<TManager, TState> : PageViewModelBase
		where TState : PageViewModelNavigationStateBase, new()
		where TManager : NavigationStateManager<Guid, TState>
	{
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ConsentPageViewModel<TManager, TState>>();

		/// <summary>
		/// Static fields of a generic class exist once per constructed type, so each
		/// TManager/TState combination resolves these separately.
		/// </summary>
		protected static readonly Model.Consent.IConsentManager _consentManager;
		protected static readonly IPersistenceManager _persistenceManager;

		protected override ObservableCollection<PageElementViewModel> Elements {
			get {
				return PageElements;
			}
		}

		/// <summary>
		/// Wait blocks whichever thread first touches this type. If either singleton task faults,
		/// Wait throws, the type initializer fails and the type cannot be used afterward.
		/// </summary>
		static ConsentPageViewModel() {
			var consentManagerTask = global::Common.Singleton.Get<Model.Consent.IConsentManager>();
			consentManagerTask.Wait();
			_consentManager = consentManagerTask.Result;
			
			var persistenceManager = global::Common.Singleton.Get<IPersistenceManager>();
			persistenceManager.Wait();
			_persistenceManager = persistenceManager.Result;
		}

		protected ConsentPageViewModel() {
			try
			{
				// When the container cannot supply the singleton, the fallback builds a plain
				// NavigationStateManager and casts it with as. That yields an instance only when
				// TManager is exactly that type, and null for a derived TManager.
				StateDataManager = Mvx.GetSingleton<TManager>();
			}
			catch (Exception)
			{
				StateDataManager = new NavigationStateManager<System.Guid, TState>() as TManager;
			}
		}

		public virtual void Init(ConsentPageViewModelInitArguments args)
		{
			// With Guid.Empty the lookup is skipped and StateData keeps its current value, which
			// is null on a fresh page. An unknown id is only traced, not thrown.
			if (args.FlowId != Guid.Empty) {
				if (StateDataManager.TryGetItem(args.FlowId, out TState result))
				{
					StateData = result;
				}
				else
				{
					logger.Trace("Flow with id '{0}' not found", args.FlowId);
				}
			}

			Item = args.Item;
			State = args.State;
			logger.Trace("--- PageViewModel.Init for Flow with id '{0}'", args.FlowId);
			// Runs last so overrides already see StateData, Item and State.
			OnInitComplete();
		}

		public int Item { get; set; }
		
		public Model.Consent.ConsentState State { get; set; }

		protected virtual void OnInitComplete() {}

		protected TState StateData { get; set; }

		protected TManager StateDataManager { get; set; }

		/// <summary>
		/// Only FlowId is set, so the next page receives Item 0 and the default State. StateData
		/// must be non-null here.
		/// </summary>
		protected ConsentPageViewModelInitArguments CreateNextPageArgs()
		{
			return new ConsentPageViewModelInitArguments
			{
				FlowId = StateData.Id,
			};
		}

		protected ToolbarButtonViewModel CreateGoToPreviousButton(Alignment alignment = Alignment.Left)
		{
			// Closes this page, and is disabled while IsBusy.
			var confirmationPageButtonCommand = new SimplePageButtonCommand(m => { Close(this); 
				},
				m => (!IsBusy));

			var icon = new IconViewModel
			{
				IconName = "icon_arrow_left_circle_s",
				NormalColor = SharedThemeManager.LightTheme.Brand,
			};

			var label = new LabelViewModel
			{
				Text = new Classes.StringsIds("ROSNewRSRButtonPrevious"),
				FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter
			};

			return CreateButton(confirmationPageButtonCommand, label, icon, alignment: alignment, iconAlignment: Alignment.Left);
		}

		protected ToolbarButtonViewModel CreateFooterTitle(Classes.StringsIds title, Alignment alignment = Alignment.Center) {

			var confirmationPageButtonCommand = new SimplePageButtonCommand(null, null);
			var icon = new IconViewModel {
			};

			var label = new LabelViewModel {
				Text = title,
				FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter
			};


			return CreateButton(confirmationPageButtonCommand, label, icon, alignment: alignment, iconAlignment: Alignment.Left);
		}

		protected ToolbarButtonViewModel CreateCancelButton(Alignment alignment = Alignment.Right)
		{
			// Always enabled. It first tells the consent manager to abort, then runs CancelFlow,
			// which subclasses override.
			var confirmationPageButtonCommand = new SimplePageButtonCommand(m => 
				{ 
					_consentManager.AbortConsentFlow();
			CancelFlow();
				},
				m => (true));

			var icon = new IconViewModel
			{
				IconName = "icon_close_m",
				NormalColor = SharedThemeManager.LightTheme.Element,
			};

			return CreateButton(confirmationPageButtonCommand, icon: icon, type: ToolbarButtonType.Cancel, alignment: alignment, iconAlignment: Alignment.Left);
		}

		/// <summary>
		/// The target type is fixed at compile time and wrapped in a resolver so both variants
		/// share one navigation path.
		/// </summary>
		protected ToolbarButtonViewModel CreateContinueButton<T>(Alignment alignment = Alignment.Right, bool includeIcon = true, Classes.StringsIds text = null) where T : ConsentPageViewModel<TManager, TState>
		{
			return this.CreateDynamicContinueButton(() => typeof(T), alignment, includeIcon, text);
		}

		protected ToolbarButtonViewModel CreateDynamicContinueButton(Func<Type> viewModelResolveFunc, Alignment alignment = Alignment.Right, bool includeIcon = true, Classes.StringsIds text = null)
		{
			if (viewModelResolveFunc == null)
			{
				throw new ArgumentNullException("viewModelResolveFunc");
			}

			// A flow is started lazily with a new Guid when none exists. This page becomes the
			// launcher only if none is recorded yet, so the first page of a flow stays the
			// launcher as later pages navigate on.
			var confirmationPageButtonCommand = new SimplePageButtonCommand(m =>
			{
					if (StateData == null)
					{
						StateData = StateDataManager.StartNew(Guid.NewGuid());
					}

					if (StateData.Launcher == null)
					{
						StateData.Launcher = this;
					}

				// NavigationWillOccur is skipped while navigation is blocked, but ShowViewModel
				// below runs in either case. The canExecute predicate also disables the button
				// while blocked.
				if (!NavigationBlocked)
				{
					NavigationWillOccur();
				}

				// The resolver is called at click time, so the target page can depend on state
				// that changed after the button was built.
				ShowViewModel(viewModelResolveFunc(), new ConsentPageViewModelInitArguments
				{
					FlowId = StateData.Id
				});
			},
			m => (!NavigationBlocked));

			var icon = !includeIcon ? null : new IconViewModel
			{
				IconName = "icon_arrow_right_circle_s",
				NormalColor = SharedThemeManager.LightTheme.Brand,
			};

			var label = new LabelViewModel
			{
				Text = text ?? new Classes.StringsIds("ROSNewRSRButtonNext"),
				FontStyle = SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight
			};

			return CreateButton(confirmationPageButtonCommand, label, icon, type: ToolbarButtonType.Navigation, alignment: alignment, iconAlignment: Alignment.Right);
		}

		protected ToolbarButtonViewModel CreateStartButton(Action<PageViewModelBase> execute, Func<PageViewModelBase, bool> canExecute = null, Alignment alignment = Alignment.Center, Classes.StringsIds text = null) {
			// A null canExecute means the button is always enabled.
			var confirmationPageButtonCommand = new SimplePageButtonCommand(execute, m => canExecute == null || canExecute(m));
			var label = CreateButtonLabel(text ?? new Classes.StringsIds("RemoteOptimizationRFXInstallationButtonStart"), SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight);
			return CreateButton(confirmationPageButtonCommand, label, null, alignment: alignment, iconAlignment: Alignment.Left);
		}

		protected ToolbarButtonViewModel CreateDynamicStartButton<T>(Alignment alignment = Alignment.Center, Classes.StringsIds text = null) {
			return this.CreateDynamicStartButton(() => typeof(T), alignment, text);
		}

		protected ToolbarButtonViewModel CreateDynamicStartButton(Func<Type> viewModelResolveFunc, Alignment alignment = Alignment.Center, Classes.StringsIds text = null) {
			// Reuses the continue button's flow start and navigation, then drops the icon and
			// swaps in the start text.
			var btn = this.CreateDynamicContinueButton(viewModelResolveFunc, alignment, true);
			btn.Icon = null;
			btn.Label.Text =  text ?? new Classes.StringsIds("RemoteOptimizationRFXInstallationButtonStart");
			return btn;
		}

		protected ToolbarButtonViewModel CreateButton(PageButtonCommand cmd, LabelViewModel label = null, IconViewModel icon = null, ToolbarButtonType type = ToolbarButtonType.Standard, Alignment alignment = Alignment.Default, Alignment iconAlignment = Alignment.Left)
		{
			// At least one of label or icon is required. CreateCancelButton, for example, passes
			// only an icon.
			if (label == null && icon == null)
			{
				throw new InvalidOperationException("Creating a page button without either a label or an icon is not allowed");
			}

			return new ToolbarButtonViewModel
			{
				ButtonType = type,
				Click = cmd,
				HorizontalAlignment = alignment,
				Label = label,
				Icon = icon,
				IconHorizontalAlignment = iconAlignment,
			};
		}

		/// <summary>
		/// These label overloads differ only in the font style they pass to the two-argument
		/// version.
		/// </summary>
		protected LabelViewModel CreateButtonLabel(StringsIds text)
		{
			return CreateButtonLabel(text, SharedThemeManager.LightTheme.FontStyles.Button1);
		}

		protected LabelViewModel CreateAlternateButtonLabel(StringsIds text)
		{
			return CreateButtonLabel(text, SharedThemeManager.LightTheme.FontStyles.ToolbarItemActiveCenter);
		}

		protected LabelViewModel CreateBoldButtonLabel(StringsIds text)
		{
			return CreateButtonLabel(text, SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight);
		}

		protected LabelViewModel CreateButtonLabel(StringsIds text, FontStyle style) {
			return new LabelViewModel
			{
				FontStyle = style,
				Text = text,
			};
		}
	}
}
