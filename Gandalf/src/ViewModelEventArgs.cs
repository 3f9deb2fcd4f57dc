using System;
using MvvmCross.Core.ViewModels;

namespace Gandalf
{
	/// <summary>
	/// Carries a view model and the type it is reported under, for events about view models.
	/// </summary>
	public class ViewModelEventArgs
    {
        public readonly Type ViewModelType;
        public readonly IMvxViewModel ViewModel;

        /// <summary>
        /// Uses the runtime type, so a null view model throws NullReferenceException here.
        /// </summary>
        public ViewModelEventArgs(IMvxViewModel viewModel) : this(viewModel.GetType(), viewModel)
        {
        }

        public ViewModelEventArgs(Type viewModelType, IMvxViewModel viewModel)
        {
            ViewModelType = viewModelType;
            ViewModel = viewModel;
        }
    }
}
