/*
 * Bindable state for a single button: a title split into up to three lines, normal and disabled
 * colours, selected, enabled and interactive flags, a value string, image and icon names, and a
 * click command. Every setter goes through SetProperty, so change notifications fire only when a
 * value actually changes.
 */
using System;
using Resources;

namespace Gandalf.ViewModels.FineTuning
{
	public class TSGButtonViewModel : MvvmCross.Core.ViewModels.MvxViewModel
	{
		public TSGButtonViewModel()
		{
			DisabledColor = SharedThemeManager.DarkTheme.DividerSubtle;
			NormalColor = SharedThemeManager.DarkTheme.Brand;
		}

		/// <summary>
		/// Splits on single spaces and keeps at most three words. For example, "Ocean waves on
		/// shore" gives "Ocean", "waves" and "on", and "shore" is dropped. The lines are rebuilt
		/// only when SetProperty reports a title change. The plain Title setter never touches them.
		/// title.Text must be non-null because Split runs first.
		/// </summary>
		public void SetTitleText(Classes.StringsIds title)
		{
			var titleSplits = title.Text.Split(' ');

			if (SetProperty(ref this.title, title))
			{
				TitleLine1 = new Classes.StringsIds(title.UITestID, titleSplits.Length >= 1 ? titleSplits[0] : "");
				TitleLine2 = new Classes.StringsIds(title.UITestID, titleSplits.Length > 1 ? titleSplits[1] : "");
				TitleLine3 = new Classes.StringsIds(title.UITestID, titleSplits.Length > 2 ? titleSplits[2] : "");
			}
		}

		/// <summary>
		/// Starts as true through the field initializer.
		/// </summary>
		public bool Interactive
		{
			get
			{
				return interactiveMode;
			}

			set
			{
				SetProperty(ref interactiveMode, value);
			}
		}

		public GNColor NormalColor
		{
			get
			{
				return normalColor;
			}

			set
			{
				SetProperty(ref normalColor, value);
			}
		}

		public GNColor DisabledColor
		{
			get
			{
				return disabledColor;
			}

			set
			{
				SetProperty(ref disabledColor, value);
			}
		}

		public Classes.StringsIds Title
		{
			get
			{
				return title;
			}
			set
			{
				SetProperty(ref title, value);
			}
		}

		public Classes.StringsIds TitleLine1
		{
			get
			{
				return titleLine1;
			}
			set
			{
				SetProperty(ref titleLine1, value);
			}
		}

		public Classes.StringsIds TitleLine2
		{
			get
			{
				return titleLine2;
			}
			set
			{
				SetProperty(ref titleLine2, value);
			}
		}

		public Classes.StringsIds TitleLine3
		{
			get
			{
				return titleLine3;
			}
			set
			{
				SetProperty(ref titleLine3, value);
			}
		}

		public MvvmCross.Core.ViewModels.IMvxCommand Click
		{
			get
			{
				return clickCommand;
			}
			// Only code inside the assembly can replace the command. TSGNaturalSoundsViewModel
			// sets it when it builds a button.
			internal set
			{
				SetProperty(ref clickCommand, value);
			}
		}

		public bool Selected
		{
			get
			{
				return selected;
			}

			set
			{
				SetProperty(ref selected, value);
			}
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				SetProperty(ref enabled, value);
			}
		}

		/// <summary>
		/// The value compared by TSGNaturalSoundsViewModel.SelectedButton to mark which button is
		/// selected.
		/// </summary>
		public string Value
		{
			get
			{
				return unifiedValue;
			}
			set
			{
				SetProperty(ref unifiedValue, value);
			}
		}

		public string BackgroundImage
		{
			get
			{
				return backgroundImage;
			}
			set
			{
				SetProperty(ref backgroundImage, value);
			}
		}

		public string IconName
		{
			get
			{
				return iconName;
			}
			set
			{
				SetProperty(ref iconName, value);
			}
		}

		private GNColor normalColor;
		private GNColor disabledColor;
		private Classes.StringsIds title;
		private Classes.StringsIds titleLine1;
		private Classes.StringsIds titleLine2;
		private Classes.StringsIds titleLine3;
		private MvvmCross.Core.ViewModels.IMvxCommand clickCommand;
		private bool selected;
		private string backgroundImage;
		private bool enabled;
		private string unifiedValue;
        private string iconName;
        bool interactiveMode = true;
	}
}
