/*
 * Builds labels, icons, font styles, date strings and page elements from the light theme. Shared
 * font styles and colors are read from SharedThemeManager.LightTheme into static fields, and the
 * factory methods attach them to new label view models. AddHeader and AddQuestionnaireElements
 * append element sequences to a list the caller owns, putting spacer dividers around titles.
 * CreateCloudUnavailableElements yields a fixed set of elements. Dates use the short date pattern
 * of the current UI culture.
 */
using Gandalf.Classes;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.EntryFlow.Elements;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Gandalf.ROS.Common
{
    public static class RosStylingHelper
    {
        #region Fonts
        /// <summary>
        /// These fields are read from the theme once, when the type initializes, and hold whatever
        /// the theme returned at that point.
        /// </summary>
        private static GNColor messageBackgroundColor = SharedThemeManager.LightTheme.Background;
        public static GNColor MessageBackgroundColor => messageBackgroundColor;

        private static GNColor messageHeaderBackgroundColor = SharedThemeManager.LightTheme.Background3;
        public static GNColor MessageHeaderBackgroundColor => messageHeaderBackgroundColor;

        private static GNColor messageTitleBackgroundColor = SharedThemeManager.LightTheme.Background3;
        public static GNColor MessageTitleBackgroundColor => messageTitleBackgroundColor;

        private static FontStyle messageFont = SharedThemeManager.LightTheme.FontStyles.BodyLeftSpaced;
        private static FontStyle messageItalicsFont = SharedThemeManager.LightTheme.FontStyles.BodyLeftSpacedItalic;
        private static FontStyle centeredMessageFont = SharedThemeManager.LightTheme.FontStyles.BodyCentered;
        private static FontStyle headerFont = SharedThemeManager.LightTheme.FontStyles.CaptionHeaderLeft;
        private static FontStyle titleFont = SharedThemeManager.LightTheme.FontStyles.BodyLeft;
        private static FontStyle captionHeaderFont = SharedThemeManager.LightTheme.FontStyles.CaptionHeaderLeft;
        private static FontStyle messageTinyFont = SharedThemeManager.LightTheme.FontStyles.CaptionHeaderLeft;

        /// <summary>
        /// "d" is the .NET standard short date pattern. Its exact layout comes from the culture
        /// passed to ToString.
        /// </summary>
        public static String DateFormatString { get; } = "d";

        public const float HeaderTopSpace = 22;

        /// <summary>
        /// Null arguments fall back to 12 for both head indents and to -12 for the tail. For
        /// example, passing only headIndent 20 gives a first line of 20, a hanging indent of 12 and
        /// a tail of -12.
        /// </summary>
        public static FontStyle CreateIndentedStyle(FontStyle originalStyle, float? headIndent = null, float? hangingIndent = null, float? tailIndent = null)
        {
            FontStyle style = originalStyle;
            style.FirstLineHeadIndent = headIndent ?? 12;
            style.HangingHeadIndent = hangingIndent ?? 12;
            style.TailIndent = tailIndent ?? -12;
            return style;
        }

        public static LabelViewModel CreateMessageLabel(StringsIds text) => new LabelViewModel() { FontStyle = messageFont, Text = text };
        public static LabelViewModel CreateItalicsMessageLabel(StringsIds text) => new LabelViewModel() { FontStyle = messageItalicsFont, Text = text };
        public static LabelViewModel CreateCenteredMessageLabel(StringsIds text) => new LabelViewModel() { FontStyle = centeredMessageFont, Text = text };
        public static LabelViewModel CreateTitleLabel(StringsIds text) => new LabelViewModel() { FontStyle = titleFont, Text = text };
        public static LabelViewModel CreateHeaderLabel(StringsIds text) => new LabelViewModel() { FontStyle = headerFont, Text = text };
        public static IconViewModel CreateBrandTintedIcon(string imageName) => new IconViewModel() { NormalColor = SharedThemeManager.LightTheme.Brand, IconName = imageName };
        public static IconViewModel CreateTintedIcon(string imageName) => new IconViewModel() { NormalColor = SharedThemeManager.LightTheme.Element, IconName = imageName };
        /// <summary>
        /// Uses CurrentUICulture rather than CurrentCulture, so the date layout follows the UI
        /// culture.
        /// </summary>
        public static string CreateFormattedDateString(DateTimeOffset date) => date.ToString(DateFormatString, CultureInfo.CurrentUICulture);
        public static LabelViewModel CreateCaptionHeader(StringsIds text) => new LabelViewModel() { FontStyle = captionHeaderFont, Text = text };

        public static LabelViewModel CreateCenterHeader(StringsIds text)
        {
            // Takes the theme's HeaderCenter style and sets its weight to Bold.
            var fontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter;
            fontStyle.Weight = "Bold";
            return new LabelViewModel() { FontStyle = fontStyle, Text = text };
        }

        public static LabelViewModel CreateTinyFooterText(StringsIds text)
        {
            // This sets ForceToUpperCase on the shared messageTinyFont field itself, so the
            // setting stays in that field for every later call.
            messageTinyFont.ForceToUpperCase = false;
            return new LabelViewModel() { FontStyle = messageTinyFont, Text = text };
        }

        public static void UpdateStatusText(Gandalf.ViewModels.EntryFlow.Elements.ConnectionProgressViewModel status)
        {
            // Progress is divided by 100 because the "0%" format multiplies by 100. For example, a
            // Progress of 45 becomes 0.45 and prints as "45%".
            var progress = status.Progress / 100.0;
            status.SetStatusText(new StringsIds(UITestIDs.ConnectionProgress, progress.ToString("0%")));
        }

        /// <summary>
        /// Appends a header block to the caller's list. The block is an optional top spacer, a
        /// Background3 band 16.5 high, the title element, and then a Background3 band 5 high.
        /// </summary>
        public static void AddHeader(List<PageElementViewModel> result, StringsIds text, bool autoAddTopSpace = true)
        {
            var color = SharedThemeManager.LightTheme.Background3;
            var background = SharedThemeManager.LightTheme.Background;

            // The top spacer is skipped when the list is empty, so a header at the very start of a
            // page gets no 22-high gap.
            if (autoAddTopSpace && result.Count > 0)
            {
                result.Add(new DividerPageElementViewModel()
                {
                    Height = HeaderTopSpace,
                    BackgroundColor = background,
                    IndentationLevel = -1,
                });
            }

            result.Add(new DividerPageElementViewModel()
            {
                Height = 16.5f,
                BackgroundColor = color,
                IndentationLevel = -1,
            });

            result.Add(MessagePageElementViewModel.CreateTitleWithText(text));

            result.Add(new DividerPageElementViewModel()
            {
                Height = 5,
                BackgroundColor = color,
                IndentationLevel = -1,
            });
        }

        public const string DefaultBullet = "•";
        public static LabelViewModel CreateDefaultBullet()
        {
            // Creates a plain message label with the bullet text, then replaces its font with the
            // bullet style.
            var label = CreateMessageLabel(new StringsIds(UITestIDs.DefaultBullet, DefaultBullet));
            label.FontStyle = CreateDefaultBulletStyle();
            return label;
        }

        public static FontStyle CreateDefaultBulletStyle()
        {
            // Uses the message font with a hanging head indent of 12. AddQuestionnaireElements
            // builds its answer style on top of this one.
            var style = messageFont;
            style.HangingHeadIndent = 12;
            return style;
        }
        #endregion

        /// <summary>
        /// Appends a summary of a questionnaire. It adds a divider and header, then a title
        /// paragraph and a bulleted answer paragraph for each shown question, a newline element and
        /// a received-date element. A null questionnaire adds nothing.
        /// </summary>
        internal static void AddQuestionnaireElements(RSRQuestionnaireInfo questionnaire, DateTimeOffset receivedDate, List<PageElementViewModel> elements)
        {
            if (questionnaire == null)
            {
                return;
            }
            // The index is captured before AddHeader runs, so the divider can be inserted in front
            // of the whole header block instead of after it.
            var headerIndex = elements.Count;
            // Passing false suppresses AddHeader's 22-high top spacer; the divider inserted next
            // sits in its place.
            AddHeader(elements, new StringsIds("ROSNewRSRSummaryTitle"), false);
            elements.Insert(headerIndex, new DividerPageElementViewModel()
            {
                IndentationLevel = -1,
                BackgroundColor = SharedThemeManager.LightTheme.Divider,
            });

            var questionStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeftSpaced;
            // Question titles are forced to upper case.
            questionStyle.ForceToUpperCase = true;

            var answerStyle = CreateDefaultBulletStyle();
            // Answers start from the bullet style but indent further: the first line at 18 and
            // wrapped lines at 30.
            answerStyle.FirstLineHeadIndent = 18;
            answerStyle.HangingHeadIndent = 30;

            elements.Add(MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()));
            foreach (var question in questionnaire.Questions)
            {
                // The free-text question built by RsrFlow.AddMessage is shown under a fixed
                // description heading. It is shown only when at least one of its answers has
                // non-blank OtherAnswer text; otherwise it is skipped entirely.
                if (question.TitleId == "ROSOtherAnswerTitle") // "Other row -> Your description:"
                {
                    if (question.Answers == null)
                    {
                        continue;
                    }
                    else if (!question.Answers.Any(x => !string.IsNullOrWhiteSpace(x.OtherAnswer)))
                    {
                        continue;
                    }
                    else
                    {
                        elements.Add(new ParagraphPageElementViewModel(new StringsIds("ROSRftDetailsTitleYourDescription"), questionStyle));
                    }
                }
                else
                {
                    elements.Add(new ParagraphPageElementViewModel(new StringsIds(UITestIDs.QuestionnaireTitle, question.TitleId), questionStyle));
                }
                var builder = new StringBuilder();
                // Keeps selected answers and any answer with non-null OtherAnswer, in their
                // original order. Each kept answer goes on its own line, and TextualAnswerFallback
                // wins over OtherAnswer. For example, kept answers with fallbacks "Loud" and
                // "Soft" produce "• Loud", a newline, then "• Soft".
                var answers = question.Answers.Where(x => x.IsSelectedAnswer || x.OtherAnswer != null).ToArray();
                for (int i = 0; i < answers.Length; i++)
                {
                    if (i > 0)
                    {
                        builder.Append(Environment.NewLine);
                    }

                    var answer = answers[i];
                    if (answer.TextualAnswerFallback != null)
                    {
                        builder.Append($"{DefaultBullet} {answer.TextualAnswerFallback}");
                    }
                    else if (answer.OtherAnswer != null)
                    {
                        builder.Append($"{DefaultBullet} {answer.OtherAnswer}");
                    }
                }

                elements.Add(new ParagraphPageElementViewModel(new StringsIds(UITestIDs.QuestionnaireElement, builder.ToString()), answerStyle));

            }
            // This newline element separates the last answer paragraph from the received date.
            elements.Add(MessagePageElementViewModel.CreateDefaultWithText(new StringsIds(UITestIDs.NewLine, Environment.NewLine)));

            var receivedDateString = new StringsIds(UITestIDs.FormattedDateShort, RosStylingHelper.CreateFormattedDateString(receivedDate));
            elements.Add(new ReceivedPageElementViewModel(null, receivedDateString, SharedThemeManager.LightTheme.Background));
        }

        /// <summary>
        /// Each enumeration yields new instances in this order: a spacer, a centered image, a
        /// spacer, a title in HeaderCenter, and a message in the indented centered body style.
        /// </summary>
        public static IEnumerable<PageElementViewModel> CreateCloudUnavailableElements()
        {
            yield return new DividerPageElementViewModel()
            {
                BackgroundColor = messageBackgroundColor,
                IndentationLevel = -1,
                Height = 30,
            };

            yield return ImagePageElementViewModel.CreateWithImage("menu_hearingaidupdate_m", null, ViewContentMode.Center);

            yield return new DividerPageElementViewModel()
            {
                BackgroundColor = messageBackgroundColor,
                IndentationLevel = -1,
                Height = 30,
            };
            yield return new ParagraphPageElementViewModel(new StringsIds("ROSGlobalFlagOffAlertTitle"), SharedThemeManager.LightTheme.FontStyles.HeaderCenter);
            yield return new ParagraphPageElementViewModel(new StringsIds("ROSGlobalFlagOffAlertMessage"), indentedCenteredMessageFontStyleLazy.Value);
        }

        /// <summary>
        /// The Lazy builds the indented centered style on first use. Every enumeration of
        /// CreateCloudUnavailableElements then reuses that value.
        /// </summary>
        private static Lazy<FontStyle> indentedCenteredMessageFontStyleLazy = new Lazy<FontStyle>(() => RosStylingHelper.CreateIndentedStyle(SharedThemeManager.LightTheme.FontStyles.BodyCentered));
    }
}
