/*
 * Base for page button commands that exposes the command's model as ViewModel.
 */
using Gandalf.Classes;
using Gandalf.Common;

namespace Gandalf.ViewModels.Common.Pages
{
    public abstract class PageButtonCommand : AbstractCommand<PageViewModelBase>
    {
        public PageViewModelBase ViewModel => this.Model;
    }
}
