/*
 * Passes a typed parameter between view models by serializing it to JSON under one dictionary key
 * when showing a view model. Init then deserializes that JSON back into TInit and hands it to
 * RealInit.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Collections.Generic;

namespace Gandalf.ViewModels
{
    public class BaseViewModel : MvxViewModel
    {
        /// <summary>
        /// The key must match the name of Init's argument, because MvvmCross fills Init arguments
        /// from the navigation data by name.
        /// </summary>
        private const string ParameterName = "parameter";
        protected bool ShowViewModel<TViewModel, TInit>(TInit parameter) where TViewModel : BaseViewModel<TInit>
        {
            var jsonConverter = Mvx.Resolve<MvvmCross.Platform.Platform.IMvxJsonConverter>();
            var serializedParameter = jsonConverter.SerializeObject(parameter);
            var data = new Dictionary<string, string>
            {
                { ParameterName, serializedParameter }
            };

            return base.ShowViewModel<TViewModel>(data);    
        }

        
    }


    public abstract class BaseViewModel<TInit> : BaseViewModel
    {
        protected abstract void RealInit(TInit parameter);
        

        public void Init(string parameter)
        {
            var jsonConverter = Mvx.Resolve<MvvmCross.Platform.Platform.IMvxJsonConverter>();
            var parsed = jsonConverter.DeserializeObject<TInit>(parameter);
            RealInit(parsed);
        }
    }
}
