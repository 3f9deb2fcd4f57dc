namespace Gandalf.TargetBindings
{
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Platform.Platform;

    /// <summary>
    /// Creates a <see cref="GandalfTargetBinding"/>.
    /// </summary>
    public class GandalfTargetBinding
    {
    }
}
