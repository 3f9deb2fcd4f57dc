/*
 * Header element for the firmware update page: a centered caption, a centered message, a tinted
 * icon and a bordered install button, each held in a property that raises change notifications.
 * Its ShowRFUPackageValidationCommand opens CheckRFUDownloadViewModel, which shows whether the
 * downloaded packages pass their certificate and data checks.
 */
namespace Gandalf.ROS.RFU
{
    using System;
    using Classes;
    using Common;
    using global::Common.Logging;
    using Gandalf;
    using Gandalf.Helpers;
    using Gandalf.ROS.Common;
    using Gandalf.ViewModels.Common;
    using Gandalf.ViewModels.Common.Factories;
    using Gandalf.ViewModels.Common.Pages;
    using MvvmCross.Core.ViewModels;
    using Cloud;
    using CyveZo.XPlatform.CloudAgentMobile;
    using CyveZo.XPlatform.CommonDataFormatAPI;
    using CyveZo.XPlatform.CommonDataFormatAPI.Models;
    using CyveZo.XPlatform.Helpers;


    public class RfuDetailsHeaderViewModel : PageElementViewModel
    {
        /// <summary>
        /// Icon name used when the constructor receives no image name.
        /// </summary>
        const string DefaultIconName = "menu_firmupdate_s";
       
        private LabelViewModel _captionModel;

        private LabelViewModel _textModel;

        private IconViewModel _iconModel;

        private ButtonViewModel _installButton;

        public IMvxCommand ShowRFUPackageValidationCommand { get; } 

        /// <summary>
        /// Caption and text may be null and are passed to the label helpers unchanged. The install
        /// button takes its label from a string ID and uses the light color style.
        /// </summary>
        public RfuDetailsHeaderViewModel(StringsIds caption = null, StringsIds text = null, String imageName = DefaultIconName)
        {
           Caption = CreateCaptionHeader(caption);

           Text = CreateMessageLabel(text);

            Icon = RosStylingHelper.CreateTintedIcon(imageName);

            InstallButton = ButtonViewModelFactory.CreateBorderedButton(string.Empty, new StringsIds("RemoteOptimizationRFUUpdateButtonInstall"), null, ColorStyles.Light);

            ShowRFUPackageValidationCommand = new MvxCommand(CheckRFUDownload);
        }

        /// <summary>
        /// Opens CheckRFUDownloadViewModel with no arguments.
        /// </summary>
        private void CheckRFUDownload()
        {
            ShowViewModel<CheckRFUDownloadViewModel>();
        }


        private LabelViewModel CreateMessageLabel(StringsIds text)
        {
            return RosStylingHelper.CreateMessageLabel(text).CenterAligned();
        }

        /// <summary>
        /// Built the same way as the message label, plus one extra Weighted("") call.
        /// </summary>
        private LabelViewModel CreateCaptionHeader(StringsIds caption)
        {
            return RosStylingHelper.CreateMessageLabel(caption).CenterAligned().Weighted("");
        }
    

public LabelViewModel Caption 
		{
			get { return _captionModel; }
			set { SetProperty(ref _captionModel, value); }
		}

		public LabelViewModel Text 
		{
			get { return _textModel; }
			set { SetProperty(ref _textModel, value); }
		}

		public IconViewModel Icon 
		{
			get { return _iconModel; }
			set { SetProperty(ref _iconModel, value); }
		}

		public ButtonViewModel InstallButton
		{
			get { return _installButton; }
			set { SetProperty(ref _installButton, value); }
		}
	}
}
