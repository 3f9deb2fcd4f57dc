// Stand-in for MvvmCross 5.1 (not served): something that takes a data context.
namespace MvvmCross.Platform.Core
{
    public interface IMvxDataConsumer
    {
        object DataContext { get; set; }
    }
}
