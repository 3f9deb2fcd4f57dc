// Stand-in for MvvmCross 5.1 (not served): builds a view model for a request and runs its life cycle.
using System;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);
    }

    /// <summary>
    /// Constructs the view model with its constructor dependencies from the container, then
    /// calls Init with the request's parameters, ReloadState with the saved state (if any),
    /// Start, Prepare and Initialize.
    /// </summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
        {
            IMvxViewModel viewModel;
            try
            {
                viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
            }
            catch (Exception e)
            {
                throw new MvxException(e, "Failed to construct view model {0}", request.ViewModelType.Name);
            }
            viewModel.Init(new MvxBundle(request.ParameterValues));
            if (savedState != null)
            {
                viewModel.ReloadState(savedState);
            }
            viewModel.Start();
            viewModel.Prepare();
            viewModel.Initialize().ContinueWith(
                t => MvxTrace.Trace(MvxTraceLevel.Error, "Initialize of {0} failed: {1}", request.ViewModelType.Name, t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
            return viewModel;
        }
    }
}
