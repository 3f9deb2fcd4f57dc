namespace Gandalf.ViewModels.Common.Pages
{
    /// <summary>
    /// Marks a grid of options, whatever the type of its values.
    /// </summary>
    public interface IOptionGridViewModel
    {
    }
}
