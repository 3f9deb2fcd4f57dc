/*
 * Adapts firmware-update progress reports for data binding: each Report call stores the reported
 * value in FirmwareUpdateProgress, whose setter raises a change notification so bound views
 * refresh. Same-assembly code can also assign the property directly and get the same notification.
 */
using System;
using Common;
using Model;

namespace Gandalf.ViewModels
{
    internal class FirmwareUpdateProgressObserver : NotifyPropertyChangedBase, IProgress<FirmwareUpdateProgress>
    {
        private FirmwareUpdateProgress firmwareUpdateProgress;

        public FirmwareUpdateProgress FirmwareUpdateProgress
        {
            get
            {
                return firmwareUpdateProgress;
            }
            internal set
            {
                firmwareUpdateProgress = value;
                RaisePropertyChanged(() => FirmwareUpdateProgress);
            }
        }

        public void Report(FirmwareUpdateProgress firmwareUpdateProgress)
        {
            FirmwareUpdateProgress = firmwareUpdateProgress;
        }
    }
}
