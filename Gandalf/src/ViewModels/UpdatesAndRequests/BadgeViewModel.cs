/*
 * Describes a small badge with a background color, an optional icon, a label and a hidden flag,
 * each setter raising change notification through SetProperty. Static factories build interaction
 * badges in the alert color and segment badges whose background and text colors swap with the
 * active flag.
 */
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.UpdatesAndRequests
{
	public class BadgeViewModel : MvxViewModel
	{
		private static readonly GNColor InteractionBackgroundColor = SharedThemeManager.LightTheme.Alert;
		private static readonly FontStyle BadgeFontStyle = SharedThemeManager.LightTheme.FontStyles.Badge;
		
		private static readonly GNColor InteractionSegmentActiveBackgroundColor = SharedThemeManager.LightTheme.Background;
		private static readonly GNColor InteractionSegmentInactiveBackgroundColor = SharedThemeManager.LightTheme.BrandAlternate;

		private GNColor backgroundColor;
		private string icon;
		private LabelViewModel text;
		private bool hidden;

		/// <summary>
		/// A new badge starts with an empty label in the badge font style, so Text is not null
		/// right after construction.
		/// </summary>
		public BadgeViewModel()
		{
			Text = new LabelViewModel
	{
		Text = new StringsIds(),
		FontStyle = BadgeFontStyle
	};
	}

		/// <summary>
		/// Converts the count to text, for example 3 becomes "3", tagged with the count test id;
		/// the string overload uses the string test id, and both end in the StringsIds overload.
		/// </summary>
		public static BadgeViewModel CreateDefaultInteraction(int count)
		{
			return CreateDefaultInteraction(new StringsIds(UITestIDs.DefaultInteractionCount, count.ToString()));
		}

		public static BadgeViewModel CreateDefaultInteraction(string text)
		{
			return CreateDefaultInteraction(new StringsIds(UITestIDs.DefaultInteractionString, text));
		}

		public static BadgeViewModel CreateDefaultInteraction(StringsIds text)
		{
			return new BadgeViewModel
			{
				BackgroundColor = InteractionBackgroundColor,
				Text = new LabelViewModel
				{
					Text = text,
					FontStyle = BadgeFontStyle
				}
			};
		}

		/// <summary>
		/// The text color is always the other segment color: active gives a background-colored fill
		/// with brand-alternate text, inactive gives a brand-alternate fill with background-colored
		/// text.
		/// </summary>
		public static BadgeViewModel CreateDefaultSegmentInteraction(StringsIds text, bool active)
		{
			var fontStyle = BadgeFontStyle;
			fontStyle.TextColor = active
				? InteractionSegmentInactiveBackgroundColor
				: InteractionSegmentActiveBackgroundColor;
			return new BadgeViewModel
			{
				BackgroundColor =
					active ? InteractionSegmentActiveBackgroundColor : InteractionSegmentInactiveBackgroundColor,
				Text = new LabelViewModel
				{
					Text = text,
					FontStyle = fontStyle
				}
			};
		}

		public GNColor BackgroundColor
		{
			get => backgroundColor;
			set => SetProperty(ref backgroundColor,value);

		}

		public string Icon
		{
			get => icon;
			set => SetProperty(ref icon,value);
		}

		public bool Hidden
		{
			get => hidden;
			set => SetProperty(ref hidden,value);
		}

		public LabelViewModel Text
		{
			get => text;
			set => SetProperty(ref text, value);
		}
	}
}
