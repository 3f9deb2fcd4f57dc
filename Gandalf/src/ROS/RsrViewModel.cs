using System;
using System.Linq;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using Newtonsoft.Json;
using Gandalf.ViewModels.Common;
using Common.Logging;
using CyveZo.XPlatform.CommonDataFormatAPI;
using Cloud;

namespace Gandalf.ROS
{
    /// <summary>
    /// List item for a remote service request, cached and replaced when fresh data arrives.
    /// </summary>
    public class RsrViewModel : Gandalf.ROS.Common.ROSUpdateListItemViewModelBase, ICacheItem, IReplacementHandler<RsrViewModel>
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RsrViewModel>();

        private static GNColor activeColor = SharedThemeManager.LightTheme.Brand;
        private static GNColor inActiveColor = SharedThemeManager.LightTheme.Element;
        private static GNColor tintColor = SharedThemeManager.LightTheme.Element;

        private const string DefaultIconName = "icon_close_m";
        private static readonly StringsIds DefaultTitle = new StringsIds();

        public bool IsNew { get; set; }

        /// <summary>
        /// Keeps the unread flag across refreshes and forces it on when the status changes to
        /// closed.
        /// </summary>
        public RsrViewModel Replace(RsrViewModel replacement)
        {
            if (replacement != null)
            {
                replacement.IsNew = this.IsNew;

                if (replacement.RsrData?.Status != RsrData?.Status)
                {
                    if (replacement.RsrData?.Status == Cloud.RSRStatus.Closed)
                    {
                        logger.Trace("RSR went from status {0} to {1}, so marking it as unread", RsrData?.Status, replacement.RsrData?.Status);
                        replacement.IsNew = true;
                    }
                }
            }
            return replacement;
        }

        protected override MvxCommand CreateShowDetailsCommand()
        {
            return new MvxCommand(
            () =>
            {
                ShowViewModel<RSRDetailsViewModel>(new
                {
                    rsrId = RsrData.Id,
                    partnerId = RsrData.HiId,
                    btAddress = RsrData.BTAddress
                });
            }
           );
        }

        /// <summary>
        /// Parameterless constructor for creation without data; RsrData stays null, so IsClosed is
        /// true.
        /// </summary>
        public RsrViewModel() : this(DefaultTitle, DateTimeOffset.Now, RSRStatus.Open, DefaultIconName)
        {
        }

        /// <summary>
        /// rsrData must not be null; its date and status build the subtitle.
        /// </summary>
        public RsrViewModel(RSRResponseInfo rsrData) : this(DefaultTitle, rsrData.ReceivedDate, rsrData.Status, DefaultIconName)
        {
            RsrData = rsrData;
        }

        public RsrViewModel(StringsIds title, DateTimeOffset timeStamp, RSRStatus status, String iconName, ButtonViewModel actionViewModel = null)
        {
            this.TitleViewModel = new LabelViewModel()
            {
                Text = title,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft
            };

            this.SubtitleViewModel = new LabelViewModel()
            {
                Text = status.ToLocalizedString() + " • " + timeStamp.ToString("d"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonLeft
            };

            this.IconViewModel = new IconViewModel()
            {
                IconName = iconName,
                SelectedColor = activeColor,
                NormalColor = tintColor
            };

            this.ActionViewModel = actionViewModel;

        }

        public RSRResponseInfo RsrData { get; set; }

        public CyveZo.XPlatform.CloudCommonData.Models.RSRQuestionnaireInfo Questionnaire { get; set; }

        [JsonIgnore]
        public LabelViewModel TitleViewModel { get; private set; }

        [JsonIgnore]
        public LabelViewModel SubtitleViewModel { get; private set; }

        [JsonIgnore]
        public IconViewModel IconViewModel { get; private set; }

        [JsonIgnore]
        public ButtonViewModel ActionViewModel { get; private set; }

        /// <summary>
        /// A missing request counts as closed.
        /// </summary>
        [JsonIgnore]
        public bool IsClosed
        {
            get
            {
                return this.RsrData == null || this.RsrData.Status == RSRStatus.Closed;
            }
        }

    }
}
