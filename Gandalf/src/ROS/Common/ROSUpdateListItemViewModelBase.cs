/*
 * Base class for update-list items. Each subclass supplies its details command, which is built on
 * the first read of ShowDetailsCommand and reused after that.
 */
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using System;

namespace Gandalf.ROS.Common
{
    public abstract class ROSUpdateListItemViewModelBase : MvxViewModel
    {
        readonly Lazy<MvxCommand> showDetailsCommandLazy;

        protected ROSUpdateListItemViewModelBase()
            : base()
        {
            showDetailsCommandLazy = new Lazy<MvxCommand>(CreateShowDetailsCommand);
        }

        [JsonIgnore]
        public MvxCommand ShowDetailsCommand => showDetailsCommandLazy.Value;

        protected abstract MvxCommand CreateShowDetailsCommand();
    }
}
