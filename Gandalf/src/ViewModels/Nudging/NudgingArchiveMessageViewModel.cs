/*
 * Represents one archived nudge as a row. It wraps a NudgeInformation, a header label and two dot
 * icons, and picks the icon from the nudge's Shown flag. Text, Title, SatisfyActivated and the two
 * icon setters raise change notifications so a bound view updates. NudgeInfo, Header and
 * NudingHeader are plain properties, and the archive fills NudgeInfo and NudingHeader in an object
 * initializer.
 */
using System;
using Gandalf.ViewModels.Common;
using Gandalf.Nudging;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.WeakSubscription;
using Persistence;

namespace Gandalf.ViewModels.Nudging
{
    public class NudgingArchiveMessageViewModel : MvxViewModel
    {
        private IconViewModel selectedIcon;
        private IconViewModel deSelectedIcon;
        private LabelViewModel text;
        private NudgeInformation _nudgeInformation;
        private string _Title;
        private bool satisfyActivated;

        public NudgeInformation NudgeInfo
        {
            get => _nudgeInformation;
            set => _nudgeInformation = value;
        }

        public HeaderViewModel Header { get; set; }

        public FontStyle NudingHeaderStyle { get; set; } = SharedThemeManager.LightTheme.FontStyles.BodyLeft;
        public LabelViewModel NudingHeader { get; set; }

        public LabelViewModel Text { get => text; set { text = value; RaisePropertyChanged("Text"); } }
        public string Title
        {
            get => _Title;
            set
            {
                // The first assignment, made in the constructor, stores the value without
                // notifying. Later assignments notify only when the text differs. Assigning null
                // stores null, so the next assignment again goes through this silent first branch.
                if (_Title == null)
                {
                    _Title = value;
                }
                else if (!_Title.Equals(value))
                {
                    _Title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        public GNColor BackgroundColor { get; set; } = SharedThemeManager.LightTheme.Background;

        
        public bool SatisfyActivated { get => satisfyActivated; set { satisfyActivated = value;
                RaisePropertyChanged(() => SatisfyActivated); } }
        /// <summary>
        /// Computed on each read, with no notification of its own, and NudgeInfo must be set before
        /// it is read. Shown true gives the selected dot, and false gives the default dot.
        /// </summary>
        public IconViewModel Icon => NudgeInfo.Shown ? SelectedIcon : DeSelectedIcon;
        public IconViewModel SelectedIcon { get => selectedIcon; set { selectedIcon = value; RaisePropertyChanged("SelectedIcon"); } }
        public IconViewModel DeSelectedIcon { get => deSelectedIcon; set { deSelectedIcon = value; RaisePropertyChanged("DeSelectedIcon"); } }

        public NudgingArchiveMessageViewModel() : base()
        {
            // The constructor gives each row the same resource title and two icons that differ
            // only in name. Both icons use the light theme's element colour.
            Title = Resources.Strings.MyMenuNudgingTipsText;
            SelectedIcon = new IconViewModel()
            {
                IconName = "icon_dot_nudge_selected2_s",
                NormalColor = SharedThemeManager.LightTheme.Element
            };

            DeSelectedIcon = new IconViewModel()
            {
                IconName = "icon_dot_nudge_default_s",
                NormalColor = SharedThemeManager.LightTheme.Element
            };
        }
    }
}
