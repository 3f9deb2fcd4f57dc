// Stand-in for MvvmCross 5.1 (not served): the view model of a view that has none of its own.
namespace MvvmCross.Core.ViewModels
{
    public class MvxNullViewModel : MvxViewModel
    {
    }
}
