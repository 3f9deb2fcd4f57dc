/*
 * Button view model for nudging dialogs that adds a bindable corner radius, per-side insets and a
 * close-button flag to ButtonViewModel, and uses the light-theme background as its normal colour.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Gandalf.Classes;
using Common;
using Gandalf.ViewModels.Common;

namespace Gandalf.ViewModels.Nudging
{
	/// <summary>
	/// A specialized view model for Nudging. It provides Nudging specific colors for the rounded button background and the border color.
	/// </summary>
	public class NudgingDialogButtonViewModel : ButtonViewModel
	{
		/// <summary>
		/// The defaults give a 4-unit corner radius, insets of 5 at the top and bottom and 30 at
		/// the left and right; they stay until a setter changes them.
		/// </summary>
		private float cornerRadius = 4f;
        private GNColor borderColor = SharedThemeManager.DarkTheme.ElementDialog;
		private float topInset = 5f;
		private float bottomInset = 5f;
		private float leftInset = 30f;
		private float rightInset = 30f;

		/// <summary>
		/// NudgingDialogBaseViewModel.Init wraps Click on buttons that have this flag so that
		/// pressing them also closes the dialog; setting the flag after Init has run adds no such
		/// wrapping.
		/// </summary>
		private bool isCloseButton;

        public NudgingDialogButtonViewModel()
        {
			this.NormalColor = SharedThemeManager.LightTheme.Background;
			// The pressed state reuses the light-theme background at half opacity.
			this.PressedColor = SharedThemeManager.LightTheme.Background.WithAlpha(0.5f);
        }

		public float CornerRadius
		{
			get { return cornerRadius; }
			set
			{
				cornerRadius = value;
				RaisePropertyChanged(() => this.CornerRadius);
			}

		}

		public float TopInset
		{
			get { return topInset; }
			set
			{
				topInset = value;
				RaisePropertyChanged(() => this.TopInset);
			}
		}

		public float BottomInset
		{
			get { return bottomInset; }
			set
			{
				bottomInset = value;
				RaisePropertyChanged(() => this.BottomInset);
			}
		}

		public float LeftInset
		{
			get { return leftInset; }
			set
			{
				leftInset = value;
				RaisePropertyChanged(() => this.LeftInset);
			}
		}

		public float RightInset
		{
			get { return rightInset; }
			set
			{
				rightInset = value;
				RaisePropertyChanged(() => this.RightInset);
			}
		}

		public bool IsCloseButton
		{
			get { return isCloseButton; }
			set
			{
				isCloseButton = value;
				RaisePropertyChanged(() => this.IsCloseButton);
			}
		}
	}
}
