/*
 * Contracts a flow navigator uses to open a view model by type, with an optional parameter, and to
 * warn it before unloading.
 */
using System;
namespace Gandalf.Managers.FlowNavigationManager
{
    public interface IFlowNavigationParameters
    {
        Type ViewModelType { get; }
        bool BackButtonIsEnabled { get; }
        object Parameter { get; set; }
    }

    public interface IFlowNavigationViewModel
    {
        void WillUnload();
    }
}
