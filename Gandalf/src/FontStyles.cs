/*
 * Builds a fixed catalogue of text styles from one IAppTheme and exposes each as a get-only
 * FontStyle property. The constructor first rejects a null theme, then builds each general style
 * in turn from the static FontName, tracking -20 and a colour read from the theme. It ends by
 * assigning the page-specific properties from general styles built earlier, so those assignments
 * must stay after the styles they read, or the page properties would get unset values. Every
 * property is assigned exactly once, inside the constructor, so the catalogue cannot change after
 * construction. The static FontName is set when the type is first used, before any constructor
 * body runs, so every style gets the config font.
 */
using System;

namespace Gandalf
{
    /// <summary>
    /// Builds every named text style once from the supplied theme, so all styles share one font
    /// family and differ only in weight, size, alignment and colour.
    /// </summary>
    public class FontStyles : IFontStyles
    {
        /// <summary>
        /// Colours are copied out of the theme at construction, so a theme swapped in later needs a
        /// new instance to take effect.
        /// </summary>
        public FontStyles(IAppTheme theme)
        {
            // This check has to stay before the first initialiser; moving any style above it would
            // let a null theme fail there instead.
            if (theme == null)
            {
                // Fails early here, because every style initialiser below reads theme members and
                // would otherwise throw a less helpful null reference.
                throw new ArgumentNullException(nameof(theme));
            }

            // Tracking -20 is used by every style in this class; changing it for one style makes
            // that style visibly wider or tighter than all the others.
            Badge = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Bold",
                Tracking = -20, 
                Size = 12f,
                TextColor = theme.Background
            };

            // LineSpace is given in Lines, so 1.5 means one and a half times the line height at
            // size 17, not 1.5 points.
            BodyCentered = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Light",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Element,
                LineSpace = 1.5f, LineSpaceUnit = LineSpaceUnit.Lines
            };

            // Same settings as CaptionLeft, and with no LineSpace set it keeps FontStyle's default
            // spacing. It is assigned to NoHearingAidsLineText and
            // NudgeNotificationPermissionToggleText at the end of the constructor, so changes here
            // reach those pages too.
            BodyLeft = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Light",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Element
            };

            // Same as BodyLeft apart from the 1.2 line spacing; keep the two in step when changing
            // size or colour.
            BodyLeftSpaced = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Light",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Element,
                LineSpace = 1.2f, LineSpaceUnit = LineSpaceUnit.Lines
            };

            // Weight "Italic" stands in place of a weight name, so this style gets the italic face
            // instead of a light one.
            BodyLeftSpacedItalic = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Italic",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Element,
                LineSpace = 1.2f, LineSpaceUnit = LineSpaceUnit.Lines
            };

            // An empty Weight leaves the weight unset, unlike the named weights "Light", "Bold" or
            // "Thin" used elsewhere.
            Button1 = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "",
                Tracking = -20, 
                Size = 15f,
				TextColor = theme.Element
            };

            // Differs from Button1 only in the Brand text colour.
            // NudgeNotificationPermissionSkipText is assigned from it, so recolouring it also
            // recolours that page's skip text.
            Button2 = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "", 
                Tracking = -20, 
                Size = 15f,
				TextColor = theme.Brand
            };

            // Matches BodyCentered except for the 1.5 line spacing, and matches CaptionLeft except
            // for the alignment. It is assigned to NoHearingAidsBodyText and
            // NudgeNotificationPermissionMessage.
            CaptionCentered = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Light",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Element,
            };

            // ForceToUpperCase makes the text upper case when it is shown, so the localized
            // strings can stay in mixed case.
            CaptionHeaderLeft = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "",
                Tracking = -20, 
                Size = 15f,
                TextColor = theme.Element,
                ForceToUpperCase = true
            };

            // Mirrors CaptionHeaderLeft with right alignment; both upper-case their text, so keep
            // the two in step.
            CaptionHeaderRight = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Right,
                Weight = "",
                Tracking = -20, 
                Size = 15f,
                TextColor = theme.Element,
                ForceToUpperCase = true
            };

            // Has exactly the same values as BodyLeft but is built as a separate style, so editing
            // one does not change the other.
            CaptionLeft = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Light",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Element,
            };

            // Unset weight at size 17 and centred. The two page title properties,
            // NoHearingAidsFoundTitle and NudgeNotificationPermissionTitle, are assigned from this
            // style. Title differs from it only in its TitleText colour.
            HeaderCenter = new FontStyle
            {
                Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "",
                Tracking = -20, 
                Size = 17f,
                TextColor = theme.Element,
            };

            // The active and inactive bottom menu styles differ only in colour: Brand when active,
            // Element when inactive. The IconLabel and ToolbarItem pairs follow the same pattern.
            BottomMenuActive = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "",
                Tracking = -20, 
                Size = 12f,
                TextColor = theme.Brand, 
            };

            // Shares its values with IconLabelInactive and IconLabelDisabled, all unset weight at
            // size 12 in the Element colour.
            BottomMenuInactive = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "",
                Tracking = -20, 
                Size = 12f,
                TextColor = theme.Element
			};

			// Uses the Background colour, so this text is only readable on a surface that is not
			// drawn in the background colour.
			HomeChargingTitle = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "Bold",
				Tracking = -20,
				Size = 15f,
				TextColor = theme.Background
			};

			// Paired with HomeChargingTitle at the same centred size 15, but in Light weight and
			// the BackgroundDialog3 colour, so the description reads as softer than the bold
			// title.
			HomeChargingDescription = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "Light",
				Tracking = -20,
				Size = 15f,
				TextColor = theme.BackgroundDialog3
			};
            
            // Same values as CardTitle1EditActive: Thin, size 26, centred, Element colour.
            ProgressSmall = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Thin",
                Tracking = -20, 
                Size = 26f,
                TextColor = theme.Element
            };

            // Card titles step down in size by number: 1 is 26, 2 is 40, 3 is 23 and 4 is 19.
            // Active variants use ElementContrast and inactive ones use ElementDialog, except
            // CardTitle1EditActive, which uses Element.
            CardTitle1Active = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Thin",
                Tracking = -20, 
                Size = 26f,
                TextColor = theme.ElementContrast
            };

            // The three centred smart button styles share Light weight at size 15 and differ only
            // in colour: Element here, ElementDialog for inactive and Background3 for selected.
            SmartButtonActiveCenter = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Light", 
                Tracking = -20, 
                Size = 15f,
                TextColor = theme.Element
            };

            // Built before SmartButtonActiveCenterSelected, although the properties are declared
            // in the other order; the order of these assignments has no effect.
            SmartButtonInactive = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Light",
                Tracking = -20, 
                Size = 15f,
                TextColor = theme.ElementDialog
            };

            // The Background3 colour marks the selected state; the alignment and size match the
            // other smart button styles, so only the colour changes on selection.
            SmartButtonActiveCenterSelected = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Light",
                Tracking = -20, 
                Size = 15f,
                TextColor = theme.Background3
            };

			// Of all the styles, only this one sets SelectedColor, which gives the selected tab a
			// colour different from its normal Brand text colour.
			TabActive = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "",
				Tracking = -20,
				Size = 15f,
				TextColor = theme.Brand,
                SelectedColor = theme.ElementContrast
			};
            
			// Differs from TabActive in its Element colour and in leaving SelectedColor unset, so
			// this style keeps FontStyle's default there.
			TabInactive = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "",
				Tracking = -20,
				Size = 15f,
				TextColor = theme.Element
			};

            // Matches HeaderCenter except for its TitleText colour, the only style that reads that
            // theme member.
            Title = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "",
                Tracking = -20, 
                Size = 17f,
                TextColor = theme.TitleText
			};

			// HeaderCenter's values aligned left.
			HeaderLeft = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Left,
				Weight = "",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Element
			};

			// Same values as ToolbarItemActiveRight: Light, size 17, right-aligned, Brand colour.
			NavigationRight = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Right,
				Weight = "Light",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Brand
			};
            
			// The only style with "Heavy" weight, at size 25 in the ElementDialog colour.
			CEText = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "Heavy",
				Tracking = -20,
				Size = 25f,
				TextColor = theme.ElementDialog
			};

			// The toolbar item styles come in active and inactive pairs for each alignment; active
			// ones use Brand and inactive ones Element.
			ToolbarItemActiveLeft = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Left,
				Weight = "Light",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Brand
			};

			// Paired with ToolbarItemActiveLeft, differing only in the Element colour.
			ToolbarItemInactiveLeft = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Left,
				Weight = "Light",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Element
			};

			// Unlike the left and right active toolbar items, the centred one is Bold, which makes
			// it equal in value to ToolbarItemActionActiveCenter.
			ToolbarItemActiveCenter = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "Bold",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Brand
			};

			// Stays Light even though its active partner is Bold, so switching the centre item
			// between states changes both weight and colour.
			ToolbarItemInactiveCenter = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "Light",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Element
			};

			// Light, like the left active item; only the centre active item is Bold.
			ToolbarItemActiveRight = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Right,
				Weight = "Light",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Brand
			};

			// Paired with ToolbarItemActiveRight, differing only in colour.
			ToolbarItemInactiveRight = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Right,
				Weight = "Light",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Element
			};

			// The action variants are Bold in the Brand colour for all three alignments and have
			// no inactive styles.
			ToolbarItemActionActiveLeft = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Left,
				Weight = "Bold",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Brand
			};

			// Centred action style, equal in value to ToolbarItemActiveCenter.
			ToolbarItemActionActiveCenter = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "Bold",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Brand
			};

			// Right-aligned action style; NavigationActionRightInactive uses the same Bold weight
			// and alignment but in the Element colour.
			ToolbarItemActionActiveRight = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Right,
				Weight = "Bold",
				Tracking = -20,
				Size = 17f,
				TextColor = theme.Brand
			};
            
			// CardTitle2 is the largest card title at size 40, in Thin weight.
			CardTitle2ActiveLeft = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Left,
				Weight = "Thin",
				Tracking = -20,
				Size = 40f,
				TextColor = theme.ElementContrast
			};

			// Inactive partner of CardTitle2ActiveLeft, differing only in the ElementDialog
			// colour.
			CardTitle2InactiveLeft = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Left,
				Weight = "Thin",
				Tracking = -20,
				Size = 40f,
				TextColor = theme.ElementDialog
			};

			// Centred version of CardTitle2ActiveLeft.
			CardTitle2ActiveCenter = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "Thin",
				Tracking = -20,
				Size = 40f,
				TextColor = theme.ElementContrast
			};

			// Inactive partner of CardTitle2ActiveCenter.
			CardTitle2InactiveCenter = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "Thin",
				Tracking = -20,
				Size = 40f,
				TextColor = theme.ElementDialog
			};

			// Icon labels are small, size 12, with unset weight; the active one uses Brand.
			IconLabelActive = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "",
                Tracking = -20,
                Size = 12f,
				TextColor = theme.Brand
			};

            // Same values as BottomMenuInactive.
            IconLabelInactive = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "",
                Tracking = -20,
                Size = 12f,
				TextColor = theme.Element
			};

            // Set up the same as IconLabelInactive; this disabled state has no look of its own
            // yet.
            IconLabelDisabled = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "",
				Tracking = -20,
                Size = 12f,
				TextColor = theme.Element
			};

			// Same size and weight as CardTitle1Active but in Element rather than ElementContrast,
			// the card title variant that does not use the contrast colour.
			CardTitle1EditActive = new FontStyle
			{
				Name = FontName,
				HorizontalAlignment = Alignment.Center,
				Weight = "Thin",
				Tracking = -20, 
				Size = 26f,
				TextColor = theme.Element
			};

			// Unlike the other styles, the alignment is set last in the initialiser; the order has
			// no effect on the result.
			NavigationActionRightInactive = new FontStyle
			{
				Name = FontName, 
				Weight = "Bold", 
				Tracking = -20, 
				Size = 17f, 
				TextColor = theme.Element,
                HorizontalAlignment = Alignment.Right
            };

            // Takes SmartButtonActiveCenter's values and aligns them left; SmartButtonRight aligns
            // the same values right.
            SmartButtonLeft = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Light",
                Tracking = -20,
                Size = 15f,
                TextColor = theme.Element
            };
            
            // Right-aligned counterpart of SmartButtonLeft.
            SmartButtonRight = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Right,
                Weight = "Light",
                Tracking = -20,
                Size = 15f,
                TextColor = theme.Element
            };

            // Size 150 is the largest of the volume styles (150, 125, 70); together they let the
            // volume number shrink step by step.
            CardVolume1Active = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Thin",
                Tracking = -20,
                Size = 150f, 
                TextColor = theme.ElementContrast
            };

            // CardTitle3 sits between CardTitle1 and CardTitle4 in size, at 23.
            CardTitle3ActiveCenter = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Thin",
                Tracking = -20,
                Size = 23f,
                TextColor = theme.ElementContrast
            };

            // Inactive partner of CardTitle3ActiveCenter in ElementDialog.
            CardTitle3InactiveCenter = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Thin",
                Tracking = -20,
                Size = 23f,
                TextColor = theme.ElementDialog
            };

            // Completes the BodyLeft set with right alignment.
            BodyRight = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Right,
                Weight = "Light",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Element
            };

            // CardTitle4 is the smallest card title, at 19.
            CardTitle4ActiveCenter = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Thin",
                Tracking = -20,
                Size = 19f,
                TextColor = theme.ElementContrast
            };

            // Inactive partner of CardTitle4ActiveCenter.
            CardTitle4InactiveCenter = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Thin",
                Tracking = -20,
                Size = 19f,
                TextColor = theme.ElementDialog
            };

            // CaptionCentered's values with the theme's Alert colour, the only style that reads
            // that member.
            CaptionAlertCentered = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Light",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Alert,
            };

            // Declared before CardVolume2Active, so the constructor order does not follow the size
            // order of the volume styles.
            CardVolume3Active = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Thin",
                Tracking = -20,
                Size = 70f, 
                TextColor = theme.ElementContrast
            };

            // The middle volume size, between CardVolume1Active and CardVolume3Active.
            CardVolume2Active = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Thin",
                Tracking = -20,
                Size = 125f,
                TextColor = theme.ElementContrast
            };

            // Welcome styles use the Background colour as the text colour, so they expect to sit
            // on a darker or image backdrop.
            WelcomeTitle = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Thin",
                Tracking = -20,
                Size = 48f,
                TextColor = theme.Background
            };

            // Upper-cases its text, like the caption headers, but in the Background colour to fit
            // the welcome backdrop.
            WelcomeHeader = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Background,
                ForceToUpperCase = true
            };

            // Same size and weight as AIAssistantText, 60 and Thin, but in Background rather than
            // ElementContrast.
            WelcomeBrandSlogan = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Thin",
                Tracking = -20,
                Size = 60f,
                TextColor = theme.Background,
            };

            // The welcome screen's brand name, question and demo button, on the same backdrop.
            WelcomeBrandName = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Bold",
                Tracking = -20,
                Size = 24f,
                TextColor = theme.Background
            };

            // Centred, unlike the left-aligned welcome title, header, slogan and brand name.
            WelcomeHIQuestion = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "Light",
                Tracking = -20,
                Size = 17f,
                TextColor = theme.Background
            };

            // Button1's size and unset weight, but in the Background colour and upper-cased for
            // the welcome backdrop.
            WelcomeDemoButton = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Center,
                Weight = "",
                Tracking = -20,
                Size = 15f,
                TextColor = theme.Background,
                ForceToUpperCase = true
            };

            // Shares the 1.2 line spacing of BodyLeftSpaced but at the smaller size 13 and in the
            // BackgroundDialog2 colour.
            LegalDisclaimerSmallBody = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Light",
                Tracking = -20,
                Size = 13f,
                TextColor = theme.BackgroundDialog2,
                LineSpace = 1.2f, LineSpaceUnit = LineSpaceUnit.Lines
            };

            // The three assistant styles are all left-aligned in ElementContrast and differ in
            // weight and size: 20 for the header, 60 for the text and 22 for the full text.
            AIAssistantHeader = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "",
                Tracking = -20,
                Size = 20f,
                TextColor = theme.ElementContrast
            };

            // The largest assistant style, in Thin weight.
            AIAssistantText = new FontStyle
            {
                Name = FontName,
				HorizontalAlignment = Alignment.Left,
				Weight = "Thin",
				Tracking = -20,
				Size = 60f,
				TextColor = theme.ElementContrast
            };

            // Light weight at 22, much smaller than AIAssistantText.
            AIAssistantFullText = new FontStyle
            {
                Name = FontName,
                HorizontalAlignment = Alignment.Left,
                Weight = "Light",
                Tracking = -20,
                Size = 22f,
                TextColor = theme.ElementContrast
            };

            // The page-specific styles below are the general ones of the same role: titles like
            // HeaderCenter, texts like CaptionCentered and BodyLeft, buttons like Button1 and Button2.
            NoHearingAidsFoundTitle = HeaderCenter;
            // CaptionCentered must already be built at this point; assigning it earlier would give
            // this property an unset value.
            NoHearingAidsBodyText = CaptionCentered;
            // BodyLeft also feeds NudgeNotificationPermissionToggleText below, so both pages share
            // it.
            NoHearingAidsLineText = BodyLeft;
            // Button1 is the unset-weight centred style in the Element colour.
            NoHearingAidsTryAgainButtonText = Button1;

            // The same HeaderCenter used for NoHearingAidsFoundTitle, so both pages' titles look
            // identical.
            NudgeNotificationPermissionTitle = HeaderCenter;
            NudgeNotificationPermissionMessage = CaptionCentered;
            NudgeNotificationPermissionToggleText = BodyLeft;
            // Button2 gives this skip text the Brand colour, unlike the Element-coloured try-again
            // button above.
            NudgeNotificationPermissionSkipText = Button2;
        }

        /// <summary>
        /// Each property below is get-only and is set once in the constructor; Badge uses the
        /// Background colour, as HomeChargingTitle does.
        /// </summary>
        public FontStyle Badge { get; }
        public FontStyle BodyCentered { get; }
        public FontStyle BodyLeft { get; }
        public FontStyle BodyLeftSpaced { get; }
        public FontStyle BodyLeftSpacedItalic { get; }
        public FontStyle Button1 { get; }
        public FontStyle Button2 { get; }
        public FontStyle CaptionCentered { get; }
        public FontStyle CaptionHeaderLeft { get; }
        public FontStyle CaptionHeaderRight { get; }
        public FontStyle CaptionLeft { get; }
        public FontStyle HeaderCenter { get; }
        public FontStyle BottomMenuActive { get; }
        public FontStyle BottomMenuInactive { get; }
        public FontStyle ProgressSmall { get; }
        public FontStyle CardTitle1Active { get; }
        public FontStyle SmartButtonActiveCenter { get; }
        public FontStyle SmartButtonActiveCenterSelected { get; }
        public FontStyle SmartButtonInactive { get; }
		public FontStyle TabActive { get; }
		public FontStyle TabInactive { get; }

        /// <summary>
        /// Read from the TitleText theme colour, unlike the other headers.
        /// </summary>
        public FontStyle Title { get; }
        public FontStyle HeaderLeft { get; }
        public FontStyle NavigationRight { get; }

		public FontStyle CEText { get; }

		public FontStyle ToolbarItemActiveLeft { get; }
		public FontStyle ToolbarItemInactiveLeft { get; }
		public FontStyle ToolbarItemActiveCenter { get; }
		public FontStyle ToolbarItemInactiveCenter { get; }
		public FontStyle ToolbarItemActiveRight { get; }
		public FontStyle ToolbarItemInactiveRight { get; }

		public FontStyle ToolbarItemActionActiveLeft { get; }
		public FontStyle ToolbarItemActionActiveCenter { get; }
		public FontStyle ToolbarItemActionActiveRight { get; }

		public FontStyle CardTitle2ActiveLeft { get; }
		public FontStyle CardTitle2InactiveLeft { get; }
		public FontStyle CardTitle2ActiveCenter { get; }
		public FontStyle CardTitle2InactiveCenter { get; }
		public FontStyle IconLabelActive { get; }
		public FontStyle IconLabelInactive { get; }
		public FontStyle IconLabelDisabled { get; }

		public FontStyle CardTitle1EditActive { get; }

		public FontStyle NavigationActionRightInactive { get; }

        public FontStyle SmartButtonLeft { get; }
	    public FontStyle SmartButtonRight { get; }

        public FontStyle CardVolume1Active { get; }

	    public FontStyle CardTitle3ActiveCenter { get; }
	    public FontStyle CardTitle3InactiveCenter { get; }

        public FontStyle BodyRight { get; }

	    public FontStyle CardTitle4ActiveCenter { get; }
	    public FontStyle CardTitle4InactiveCenter { get; }

        public FontStyle CaptionAlertCentered { get; }

        public FontStyle CardVolume3Active { get; }
        public FontStyle CardVolume2Active { get; }

        public FontStyle HomeChargingTitle { get; }
        public FontStyle HomeChargingDescription { get; }

        public FontStyle WelcomeTitle { get; }
        public FontStyle WelcomeHeader { get; }
        public FontStyle WelcomeBrandSlogan { get; }
        public FontStyle WelcomeBrandName { get; }
        public FontStyle WelcomeHIQuestion { get; }
        public FontStyle WelcomeDemoButton { get; }

        public FontStyle LegalDisclaimerSmallBody { get; }

        public FontStyle AIAssistantHeader { get; }
        public FontStyle AIAssistantText { get; }
        public FontStyle AIAssistantFullText { get; }

        /// <summary>
        /// These eight page-specific properties get no values of their own; the constructor fills
        /// them from the general styles named there.
        /// </summary>
        public FontStyle NoHearingAidsFoundTitle { get; }
        public FontStyle NoHearingAidsBodyText { get; }
        public FontStyle NoHearingAidsLineText { get; }
        public FontStyle NoHearingAidsTryAgainButtonText { get; }

        public FontStyle NudgeNotificationPermissionTitle { get; }
        public FontStyle NudgeNotificationPermissionMessage { get; }
        public FontStyle NudgeNotificationPermissionToggleText { get; }
        public FontStyle NudgeNotificationPermissionSkipText { get; }

        /// <summary>
        /// Read once per process from the shared config; every style built in the constructor uses
        /// this same font name.
        /// </summary>
        private static readonly string FontName = Resources.CommonConfig.FontName;
    }
}
