/*
 * Helpers that check or wait for what the presenter shows. Waiting polls a condition every 100 ms
 * until the condition holds or the token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gandalf.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Extensions
{
	public static class GNPresenterExtensions
	{
		public static bool IsMainScreenActive(this IGNPresenter presenter)
		{
			// The type must equal one of the listed types exactly, so subclasses don't count. A
			// null view model gives a null type, which the list doesn't contain, so the result is
			// false.
			var vmType = presenter.CurrentShownViewModel?.GetType();
			return MainScreenViewModels.Contains(vmType);
		}

		public static async Task WaitForMainScreen(this IGNPresenter presenter, CancellationToken cancellationToken = default)
		{
			await WaitFor(presenter, cancellationToken, () => IsMainScreenActive(presenter));
		}

		public static async Task WaitForActiveScreenChange(this IGNPresenter presenter, CancellationToken cancellationToken = default)
		{
			var currentVm = presenter.CurrentShownViewModel;
			// The view model shown at call time is captured first, and the wait ends at the first
			// poll that sees a different one.
			await WaitFor(presenter, cancellationToken, () => currentVm != presenter.CurrentShownViewModel);
		}

		static async Task WaitFor(IGNPresenter presenter, CancellationToken cancellationToken, Func<bool> condition)
		{
			// Cancellation ends the loop and the task completes normally. Task.Delay doesn't get
			// the token, so cancellation is noticed up to 100 ms late.
			while (!cancellationToken.IsCancellationRequested)
			{
				if (condition())
				{
					break;
				}

				await Task.Delay(100);
			}
		}

		static IEnumerable<Type> MainScreenViewModels
		{
			get
			{
				yield return typeof(MainViewModel);
				yield return typeof(HomeViewModel);
				yield return typeof(ConnectivityViewModel);
				yield return typeof(PersonalViewModel);
				yield return typeof(MoreViewModel);
			}
		}
	}
}
