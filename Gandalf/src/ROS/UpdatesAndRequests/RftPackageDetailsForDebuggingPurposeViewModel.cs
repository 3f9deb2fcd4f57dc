/*
 * Backs a screen that lists the details of one RFT package as a collection of title and value
 * entries. Navigation passes a parameter holding the RftId. Initialize runs the base
 * initialization, stores the parameter and then awaits InitializeData, so the parameter is set
 * before data loading starts. Replacing DataModel notifies bindings, and CloseCommand closes this
 * view model through the injected navigation service.
 */
using Newtonsoft.Json;
using CyveZo.XPlatform.Common;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.Classes;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using Cloud;

namespace Gandalf.ROS.UpdatesAndRequests
{
    public partial class RftPackageDetailsForDebuggingPurposeViewModel : MvxViewModel<RftPackageDetailsForDebuggingPurposeViewModelParameter>
    {
        public IMvxAsyncCommand CloseCommand
        {
            get;
        }

        private RftPackageDetailsForDebuggingPurposeViewModelParameter _parameter;
        private readonly IMvxNavigationService _navigationService;
        private readonly ICloudManager _cloudManager;
        private MvxObservableCollection<IRftPackageDetailsForDebuggingPurposeModel> _dataModel;

        public RftPackageDetailsForDebuggingPurposeViewModel(IMvxNavigationService navigationService, ICloudManager cloudManager)
        {
            _navigationService = navigationService;
            _cloudManager = cloudManager;

            CloseCommand = new MvxAsyncCommand(DoCloseCommand);
        }

        private Task DoCloseCommand()
        {
            // Returns the navigation service's task, so the async command completes only when
            // closing finishes.
            return _navigationService.Close(this);
        }

        public override async Task Initialize(RftPackageDetailsForDebuggingPurposeViewModelParameter parameter)
        {
            await base.Initialize();

            _parameter = parameter;

            await InitializeData();
        }

        public MvxObservableCollection<IRftPackageDetailsForDebuggingPurposeModel> DataModel
        {
            get
            {
                return _dataModel;
            }
            set
            {
                SetProperty(ref _dataModel, value);
            }
        }

        /// <summary>
        /// The screen title is a fixed literal rather than a StringsIds lookup.
        /// </summary>
        public string Title => "Package Details";
    }
}
