/*
 * Runs an ordered list of startup rules, each built on first use through the MvvmCross IoC
 * container and cached by type. A pass visits the rules in list order and skips those barred in
 * demo mode or already executed once. For each remaining rule whose IsMatchAsync is true, it
 * awaits ExecuteAsync. A Start call during a pass does not run in parallel; it sets a flag that
 * causes one more pass afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Gandalf.Managers.StartupManager.Rules;
using MvvmCross.Platform;

namespace Gandalf.Managers.StartupManager
{
	public class StartupManager : IStartupManager
	{
		protected readonly Model.IHearingModel _hearingModel;

		protected bool _scheduleRerun;
		private static readonly ILogger _logger = LogProvider.LogManager.GetLogger<StartupManager>();

		private Dictionary<Type, IRuleAsync> _rules = new Dictionary<Type, IRuleAsync>();

		/// <summary>
		/// This order is the order in which the rules are checked and executed on each pass.
		/// </summary>
		private readonly IEnumerable<Type> _ruleTypes = new[]
		{
			typeof(NeedsMainScreenRule),
			typeof(MigrationRule),
			typeof(TermsRule),
			typeof(WhatsNewScreenRule),
			typeof(LaunchEntryFlowRule),
			typeof(MainScreenRule),
            typeof(LiveAssistanceMissedCallRule),
            typeof(RosNotificationRule),
            typeof(WhatsNewDialogRule),
            typeof(WhatsNewViewPagerViewRule),
            typeof(ConsentRule),
            typeof(NotificationPermissionRule),
            typeof(LocationPermissionRule),
            typeof(AIAssistantRule),
            typeof(FinderLocationRule),
            typeof(DemoModeFeatureAvailabilityRule),
            typeof(LiveAssistancePermissionRule),
            typeof(LiveAssistanceBadgeRule),
            typeof(OnboardingRule),
            typeof(OnBoardingViewPagerViewRule),
            typeof(NudgingRule),
            typeof(ReceiverInEarDialogRule),
            typeof(UltraFocusDialogRule),
            typeof(RosNotificationRule)
        };

		public StartupManager(Model.IHearingModel hearingModel)
		{
			_hearingModel = hearingModel;
		}

		public bool IsRunning { get; protected set; }

		public async Task Start()
		{
			if (IsRunning)
			{
				_logger.Debug("Rescheduling the run of {0}", nameof(StartupManager));
				// Several calls during one pass collapse into a single rerun.
				_scheduleRerun = true;
				return;
			}

			IsRunning = true;
			try
			{
				foreach (var rule in Rules)
				{
					_logger.Debug("{0} processing", rule.GetType().Name);

					if (_hearingModel.DemoMode && !rule.ShowInDemoMode)
					{
						_logger.Debug("\t{0} does not run in demo mode", rule.GetType().Name);
						continue;
					}

					// IsExecuted is set only after a matching rule's ExecuteAsync completes
					// without throwing, so a rule that did not match is checked again on the next
					// pass.
					var executeOnce = rule as IExecuteOnce;
					if (executeOnce?.IsExecuted == true)
					{
						_logger.Debug("\t{0} was already executed and should only be executed once", rule.GetType().Name);
						continue;
					}

					if (await rule.IsMatchAsync())
					{
						_logger.Debug("\t{0}.ExecuteAsync()", rule.GetType().Name);
						await rule.ExecuteAsync();
					    
						if (executeOnce != null)
							executeOnce.IsExecuted = true;
					}

					_logger.Debug("\t{0} done!", rule.GetType().Name);
				}
			}
			finally
			{
				// Cleared even when a rule throws. The exception then propagates, and the rerun
				// check below is not reached.
				IsRunning = false;
			}

			if (_scheduleRerun)
			{
				_scheduleRerun = false;
				Start();
			}
		}

		public TRule GetRule<TRule>() where TRule : IRuleAsync
		{
			return (TRule)GetRule(typeof(TRule));
		}

		/// <summary>
		/// Returns null for types not in _ruleTypes. Otherwise it constructs the rule once and
		/// returns the cached instance on later calls.
		/// </summary>
		private IRuleAsync GetRule(Type ruleType)
		{
			if (!_rules.ContainsKey(ruleType))
			{
				if (!_ruleTypes.Contains(ruleType))
					return null;

                _rules[ruleType] = Mvx.IocConstruct(ruleType) as IRuleAsync;
            }

			return _rules[ruleType];
		}

		private IEnumerable<IRuleAsync> Rules => _ruleTypes.Select(GetRule);
	}
}
