using Common;
using Gandalf.ViewModels.Common;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Gandalf.ViewModels.More
{
    public class CloudSettingsViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        private Persistence.IPersistenceManager _persistenceManager;
        private Managers.LoggingManager.ILoggingManager _loggingManager;

        private FooterViewModel _footer;
        private HeaderViewModel _header;
        private MvvmCross.Core.ViewModels.IMvxCommand _itemSelected;
        private LabelViewModel _caption;

        private LabelViewModel _acceleratedLabel;
        private LabelViewModel _adlSendLabel;
        private LabelViewModel _removeDemoBagde;
        private LabelViewModel _debugModeLabel;
        private LabelViewModel _logToConsole;
        private LabelViewModel _logToFile;
        private LabelViewModel _logLevel;

        private SegmentedViewModel _logLevels;
        private LabelViewModel _logLevelValue;

        private ObservableCollection<CloudSettingViewModel> _cloudSettings = new ObservableCollection<CloudSettingViewModel>();

        private string accelerated;
        private string adlSendInterval;

        public CloudSettingsViewModel(Persistence.IPersistenceManager persistenceManager, Managers.LoggingManager.ILoggingManager loggingManager)
        {
            _persistenceManager = persistenceManager;
            _loggingManager = loggingManager;

            Footer = new FooterViewModel();
            Footer.ColorStyle = ColorStyles.Light;
            Footer.AddButton(null, new Classes.StringsIds(UITestIDs.ButtonCancel, "Cancel"), new MvvmCross.Core.ViewModels.MvxCommand(CancelCommand));
            Footer.AddButton(null, new Classes.StringsIds(UITestIDs.ButtonSave, "Save"), new MvvmCross.Core.ViewModels.MvxCommand(SaveCommand));

            Header = new HeaderViewModel();
            _header.ColorStyle = ColorStyles.Light;
            _header.Title = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Title,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "Internal Settings"),
            };

            _itemSelected = new MvvmCross.Core.ViewModels.MvxCommand<CloudSettingViewModel>(SelectionChanged);
            Classes.IAppInfo appInfo = MvvmCross.Platform.Mvx.GetSingleton<Classes.IAppInfo>();
            string configuration =
#if DEBUG
            "Debug";
#else
            "Release";
#endif
            this._caption = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "Set the current environment for the cloud interaction but only if cloud is enabled as a feature in the app. You might have to restart the App after saving the new environment setting.\n\nApp version: "
                + appInfo.AppVersionBuild + " (" + configuration + ")\nBuild date: "
                + appInfo.AppManufactureDate.ToString("yyyy-MMM-dd HH:mm:ssz", new CultureInfo("en-US"))),
            };

            _cloudSettings.Add(new CloudSettingViewModel(new Classes.StringsIds(UITestIDs.CloudURLProduction, "Production"), "https://apis.backend.example/", "<production-subscription-key>"));
            _cloudSettings.Add(new CloudSettingViewModel(new Classes.StringsIds(UITestIDs.CloudURLAlpha, "Alpha"), "https://alpapis.backend.example/", "<alpha-subscription-key>"));
            _cloudSettings.Add(new CloudSettingViewModel(new Classes.StringsIds(UITestIDs.CloudURLVerification, "Verification"), "https://verapis.backend.example/", "<verification-subscription-key>"));
            _cloudSettings.Add(new CloudSettingViewModel(new Classes.StringsIds(UITestIDs.CloudURLEvaluation, "Evaluation"), "https://evlapis.backend.example/", "<evaluation-subscription-key>"));
            _cloudSettings.Add(new CloudSettingViewModel(new Classes.StringsIds(UITestIDs.CloudURLIntegration, "Integration"), "https://intapis.backend.example/", "<integration-subscription-key>"));
            _cloudSettings.Add(new CloudSettingViewModel(new Classes.StringsIds(UITestIDs.CloudURLStageing, "Stageing"), "https://stgapis.backend.example/", "<staging-subscription-key>"));
            _cloudSettings.Add(new CloudSettingViewModel(new Classes.StringsIds(UITestIDs.CloudURLTest, "Test"), "https://tstapis.backend.example/", "<test-subscription-key>"));
            _cloudSettings.Add(new CloudSettingViewModel(new Classes.StringsIds(UITestIDs.CloudURLEducation, "Education"), "https://edu.backend.example/", "https://edu.backend.example/"));
            _cloudSettings.Add(new CloudSettingViewModel(new Classes.StringsIds(UITestIDs.CloudURLDevelopment, "Development"), "https://devgateway.backend.example/", "<development-subscription-key>"));

            this.AcceleratedLabel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "Nudging speed factor"),
            };
            this.ADLSendLabel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "ADL Interval"),
            };
            _removeDemoBagde = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "Hide badge"),
            };
            _debugModeLabel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "Debug mode"),
            };
            _logToConsole = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "Log To Console"),
            };
            _logToFile = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "Log To File"),
            };
            _logLevel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "Log Level"),
            };
            _logLevelValue = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyRight,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, _loggingManager.LogLevel.ToString()),
            };

            _logLevels = CreateLogLevelsSegmentedControl();

            UpdateAccelerated();
        }

        private async Task UpdateAccelerated()
        {
            Model.Configuration.ConfigurationManager confMan = await Singleton.Get<Model.Configuration.ConfigurationManager>();
            Accelerated = confMan.Configuration.NudgingSpeedFactor != null ? confMan.Configuration.NudgingSpeedFactor.Value.ToString() : "1";
            ADLSendInterval = confMan.Configuration.AdlSendInterval.ToString();
        }

        private SegmentedViewModel CreateLogLevelsSegmentedControl()
        {
            var logLevelNames = Enum.GetNames(typeof(global::Common.Logging.LogLevel)).Reverse().ToArray();
            var segments = logLevelNames.Select(l => new SegmentViewModel
            {
                Title = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, l),
            }).ToArray();

            var selectedSegment = 6 - (int)_loggingManager.LogLevel;

            return new SegmentedViewModel(segments)
            {
                SelectedIndex = selectedSegment,
                TintColor = SharedThemeManager.DarkTheme.Brand,
                BackColor = GNColor.Empty,
                UseArrow = false,
                Visible = true,
                SelectionChanged = new MvvmCross.Core.ViewModels.MvxCommand(() =>
                {
                    _loggingManager.LogLevel = (global::Common.Logging.LogLevel)Enum.Parse(typeof(global::Common.Logging.LogLevel), LogLevels.SelectedItem.Title.Text);
                    LogLevelValue.Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, LogLevels.SelectedItem.Title.Text);
                }),
            };
        }

        public bool CloudEnabled => !Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled;

        public string Accelerated
        {
            get
            {
                return accelerated;
            }
            set
            {
                SetProperty(ref accelerated, value, "Accelerated");
            }
        }

        public string ADLSendInterval
        {
            get
            { return adlSendInterval; }
            set
            { SetProperty(ref adlSendInterval, value, "ADLSendInterval"); }
        }

        public LabelViewModel AcceleratedLabel
        {
            get { return _acceleratedLabel; }
            set { SetProperty(ref _acceleratedLabel, value, "AcceleratedLabel"); }
        }

        public bool ForceRemovingDemoBadge
        {
            get { return Classes.DemoModeHelper.ForceHideDemoIndicator; }
            set { Classes.DemoModeHelper.ForceHideDemoIndicator = value; }
        }

        public LabelViewModel ForceRemovingDemoBadgeLabel
        {
            get { return this._removeDemoBagde; }
            set { this.SetProperty(ref _removeDemoBagde, value, "ForceRemovingDemoBadgeLabel"); }
        }

        public LabelViewModel ADLSendLabel
        {
            get { return this._adlSendLabel; }
            set { this.SetProperty(ref _adlSendLabel, value, "ADLSendLabel"); }
        }

        public bool DebugMode
        {
            get { return _persistenceManager.GetUserSettingAsBool("settings.debug.mode"); }
            set { _persistenceManager.SetUserSetting("settings.debug.mode", value); }
        }

        public LabelViewModel DebugModeLabel
        {
            get { return this._debugModeLabel; }
            set { SetProperty(ref _debugModeLabel, value, "DebugModeLabel"); }
        }

        public bool LogToFile
        {
            get { return this._loggingManager.LogToFile; }
            set { this._loggingManager.LogToFile = value; }
        }

        public LabelViewModel LogToFileLabel
        {
            get { return _logToFile; }
            set { SetProperty(ref _logToFile, value, "LogToFileLabel"); }
        }

        public bool LogToConsole
        {
            get { return this._loggingManager.LogToConsole; }
            set { this._loggingManager.LogToConsole = value; }
        }

        public LabelViewModel LogToConsoleLabel
        {
            get { return _logToConsole; }
            set { SetProperty(ref _logToConsole, value, "LogToConsoleLabel"); }
        }

        public LabelViewModel LogLevel
        {
            get { return this._logLevel; }
            set { SetProperty(ref _logLevel, value, "LogLevel"); }
        }

        public LabelViewModel LogLevelValue
        {
            get { return this._logLevelValue; }
            set { SetProperty(ref _logLevelValue, value, "LogLevelValue"); }
        }

        public SegmentedViewModel LogLevels
        {
            get { return this._logLevels; }
            set { SetProperty(ref _logLevels, value, "LogLevels"); }
        }

        public ObservableCollection<CloudSettingViewModel> CloudSettings
        {
            get { return _cloudSettings; }
            set { SetProperty(ref _cloudSettings, value, "CloudSettings"); }
        }

        public FooterViewModel Footer
        {
            get { return _footer; }
            set { SetProperty(ref _footer, value, "Footer"); }
        }

        public HeaderViewModel Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value, "Header"); }
        }

        public LabelViewModel Caption
        {
            get { return _caption; }
            set { SetProperty(ref _caption, value, "Caption"); }
        }

        /// <summary>
        /// The settings shown read-only beside their labels: debug mode and the log outputs as
        /// True/False, the cloud environment by the name of the selected one.
        /// </summary>
        public LabelViewModel DebugModeValue => CreateValueLabel(DebugMode.ToString());

        public LabelViewModel LogToConsoleValue => CreateValueLabel(LogToConsole.ToString());

        public LabelViewModel LogToFileValue => CreateValueLabel(LogToFile.ToString());

        public LabelViewModel CloudEnvironmentLabel { get; } = new LabelViewModel
        {
            FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
            Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, "Cloud Environment"),
        };

        public LabelViewModel CloudEnvironmentValue => CreateValueLabel(_cloudSettings?.FirstOrDefault(s => s.Selected)?.Name?.Text?.Text);

        private static LabelViewModel CreateValueLabel(string text)
        {
            return new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyRight,
                Text = new Classes.StringsIds(UITestIDs.CloudSettingsInternal, text),
            };
        }

        public MvvmCross.Core.ViewModels.IMvxCommand ItemSelected
        {
            get { return _itemSelected; }
            set { SetProperty(ref _itemSelected, value, "ItemSelected"); }
        }

        private async void SaveCommand()
        {
            Close(this);
            Model.Configuration.ConfigurationManager confMan = await Singleton.Get<Model.Configuration.ConfigurationManager>();
            Model.Configuration.ConfigurationData configuration = confMan.Configuration;
            if (CloudEnabled)
            {
                foreach (CloudSettingViewModel cs in _cloudSettings)
                {
                    if (cs.Selected)
                    {
                        configuration.CloudUrl = cs.Url;
                        configuration.SubscriptionKey = cs.SubscriptionKey;
                    }
                }
            }

            try
            {
                configuration.NudgingSpeedFactor = double.Parse(Accelerated);
            }
            catch (Exception)
            {
                // Ignore - parse error
            }
            if (CloudEnabled)
            {
                try
                {
                    configuration.AdlSendInterval = long.Parse(ADLSendInterval);
                }
                catch (Exception)
                {
                    // Ignore - parse error
                }
            }
            configuration.PersistentConfiguration = true;
            configuration = confMan.Load(JsonConvert.SerializeObject(configuration));
            _loggingManager.UpdateLoggingState(configuration.LogToConsole, configuration.LogToFile, configuration.LogLevel);
        }

        private void CancelCommand()
        {
            Close(this);
        }

        private void SelectionChanged(CloudSettingViewModel item)
        {
            if (CloudEnabled)
            {
                foreach (CloudSettingViewModel model in _cloudSettings)
                {
                    model.Selected = model == item;
                }
                RaisePropertyChanged(nameof(CloudEnvironmentValue));
            }
        }
    }

    public class CloudSettingViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        private bool _selected;
        private string _url, _subscriptionKey;
        private LabelViewModel name;
        private GNColor backgroundColor;

        public CloudSettingViewModel(Classes.StringsIds name, string url, string subscriptionKey)
        {
            this.name = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft,
                SelectedColor = SharedThemeManager.LightTheme.Background,
                Text = name,
            };
            this.backgroundColor = GNColor.Empty;
            SubscriptionKey = subscriptionKey;
            Url = url;
            Selected = Classes.DemoModeHelper.CloudURL == url;
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (SetProperty(ref _selected, value, "Selected") == true)
                {
                    name.Selected = value;
                    BackgroundColor = value ? SharedThemeManager.LightTheme.Brand : GNColor.Empty;
                }
            }
        }

        public LabelViewModel Name
        {
            get { return name; }
            set { SetProperty(ref name, value, "Name"); }
        }

        public string Url
        {
            get
            { return _url; }
            set
            { SetProperty(ref _url, value, "Url"); }
        }

        public string SubscriptionKey
        {
            get
            { return _subscriptionKey; }
            set
            { SetProperty(ref _subscriptionKey, value, "SubscriptionKey"); }
        }

        public GNColor BackgroundColor
        {
            get { return backgroundColor; }
            set { SetProperty(ref backgroundColor, value, "BackgroundColor"); }
        }
    }
}
