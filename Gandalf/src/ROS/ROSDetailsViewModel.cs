using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Common;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ROS
{
    /// <summary>
    /// Base for details pages: shows a loading row until LoadDetailsAsync swaps in the subclass's
    /// items.
    /// </summary>
    public abstract class ROSDetailsViewModel : RosViewModelBase
    {

        private string titleText;

        protected ROSDetailsViewModel()
        {
            Items = new ObservableCollection<object>(CreateLoadingItems());
        }

        public ObservableCollection<object> Items { get; private set; }

        public string TitleText
        {
            get { return titleText; }
            protected set { SetProperty(ref titleText, value); }
        }

        /// <summary>
        /// Reloads the existing collection in place so bound views keep the same instance.
        /// </summary>
        public async Task LoadDetailsAsync()
        {
            Items.Reload(await CreateItems());
        }

        protected ROSDetailsExceptionViewModel[] CreateExceptionItems()
        {
            return CreateExceptionItems(new StringsIds("ROSExceptionAlertMessageRetrieveData"));
        }

        protected ROSDetailsExceptionViewModel[] CreateExceptionItems(Exception ex)
        {
            // The exception text is appended to the generic retrieve-data message.
            return CreateExceptionItems(new StringsIds("ROSExceptionAlertMessageRetrieveData") + ex.Message);
        }

        protected ROSDetailsExceptionViewModel[] CreateExceptionItems(StringsIds message)
        {
            return new[]
            {
                new ROSDetailsExceptionViewModel()
                {
                    Message = new LabelViewModel()
                    {
                        FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft,
                        Text = message
                    },
                    Icon = new IconViewModel()
                    {
                        IconName = "con_alert_m",
                        NormalColor = GNColor.Empty
                    },
                }
            };
        }

        protected object[] CreateLoadingItems()
        {
            return new object[]
            {
                new LoadingViewModel
                {
                    Message = new StringsIds("RemoteOptimizationRFXDetailsLoadingMessage")
                }
            };
        }
    }
}
