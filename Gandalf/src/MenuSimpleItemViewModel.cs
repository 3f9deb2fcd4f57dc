/*
 * Base view model for one menu row: text, secondary text, left and right image names, colors,
 * accessory type and a disabled flag, plus the destination type and parameters that MenuViewModel
 * uses on tap. Setting Text builds a matching LabelViewModel and setting an image name builds an
 * IconViewModel, so views bind to these derived models rather than to the raw values. Background
 * and divider colors start from the light theme.
 */
using System;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;

namespace Gandalf
{
	public class MenuSimpleItemViewModel : GNViewModel
	{
		private StringsIds text;
		private string imageSource;
		private string imageSourceRight;
		private StringsIds secondaryText;
		private LabelViewModel textModel;
		private IconViewModel icon;
		private IconViewModel iconRight;
		private GNColor backgroundColor;
		private GNColor dividerColor;
        private MenuItemAccessoryType accessoryType;
        private bool userDisabled;
       
		public MenuSimpleItemViewModel (Type destinationViewModelType, object parameterValues = null)
		{
			DestinationViewModelType = destinationViewModelType;
			ParameterValues = parameterValues;
            BackgroundColor = SharedThemeManager.LightTheme.Background;
            DividerColor = SharedThemeManager.LightTheme.Brand;
		}

		public Type DestinationViewModelType { get; set; }

        public bool UserDisabled
        {
            get { return userDisabled; }
            // SetProperty raises only when the value changes; MenuViewModel's click command treats
            // a true value as not executable.
            set { SetProperty(ref userDisabled, value); }
        }

		public object ParameterValues { get; set; }

		public StringsIds Text
		{
			get { return this.text; }
			set
			{
				// The early return means an equal ID neither raises Text nor rebuilds TextModel.
				if (value.Equals(this.text))
					return;

				this.text = value;

				this.RaisePropertyChanged(() => Text);

			    // A new LabelViewModel is created on each change, styled with the light theme's
			    // BodyLeft font.
			    TextModel = new LabelViewModel() {Text = value, FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft};
			}
		}

		public LabelViewModel TextModel
		{
			get { return this.textModel; }
			private set
			{
				this.textModel = value;
				this.RaisePropertyChanged(() => TextModel);
			}
		}

		public StringsIds SecondaryText
		{
			get { return this.secondaryText; }
			set
			{
				if (value.Equals(this.secondaryText))
					return;

				this.secondaryText = value;
				this.RaisePropertyChanged(() => SecondaryText);
			}
		}

		public string ImageSource
		{
			get { return this.imageSource; }
			set
			{
				if (value == this.imageSource)
					return;

				this.imageSource = value;

				this.RaisePropertyChanged(() => ImageSource);

			    // A null image name clears Icon; any other name replaces Icon with a new icon in
			    // the light theme's element color, discarding one set directly through Icon.
			    if (value == null)
			    {
			        Icon = null;
			    }
			    else
			    {
			        Icon = new IconViewModel() {IconName = value, NormalColor = SharedThemeManager.LightTheme.Element};
			    }
			}
		}

		public string ImageSourceRight
		{
			get { return this.imageSourceRight; }
			set
			{
				if (value == this.imageSourceRight)
					return;

				this.imageSourceRight = value;

				this.RaisePropertyChanged(() => ImageSourceRight);

			    if (value == null)
			    {
			        IconRight = null;
			    }
			    else
			    {
			        IconRight = new IconViewModel() {IconName = value, NormalColor = SharedThemeManager.LightTheme.Element };
			    }
			}
		}

		/// <summary>
		/// Setting Icon directly does not update ImageSource, so the two can differ until
		/// ImageSource next changes.
		/// </summary>
		public IconViewModel Icon
		{
			get { return this.icon; }
			set
			{
				this.icon = value;

				this.RaisePropertyChanged(() => Icon);
			}
		}

		public IconViewModel IconRight
		{
			get { return this.iconRight; }
			set
			{
				this.iconRight = value;

				this.RaisePropertyChanged(() => IconRight);
			}
		}

		/// <summary>
		/// Raises a change on every set, with no equality check.
		/// </summary>
		public GNColor BackgroundColor
		{
			get { return backgroundColor; }
			set
			{
				backgroundColor = value;
				this.RaisePropertyChanged(() => BackgroundColor);
			}
		}

		public GNColor DividerColor
		{
			get { return dividerColor; }
			set
			{
				dividerColor = value;
				this.RaisePropertyChanged(() => DividerColor);
			}
		}

        public MenuItemAccessoryType AccessoryType
        {
            get { return accessoryType; }
            set { SetProperty(ref accessoryType, value); }
        }
    }
}
