/*
 * Abstract MvvmCross base for full-page info screens. It holds an icon and a title label that only
 * subclasses can assign, and each assignment raises a property change so bound views refresh. Each
 * subclass decides through OnClose what closing the page does.
 */
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using System;

namespace Gandalf.ViewModels.OpenTok
{
    public abstract class BasicInfoPageViewModel : MvxViewModel
    {
        private IconViewModel _image;
        private LabelViewModel _title;

        public IconViewModel Image
        {
            get
            {
                return _image;
            }
            protected set
            {
                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }

        public LabelViewModel Title
        {
            get { return _title; }
            protected set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public Guid ViewModelGuid { get; private set; }

        protected BasicInfoPageViewModel()
        {
        }

        public abstract void OnClose();
    }
}
