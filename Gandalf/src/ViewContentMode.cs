namespace Gandalf
{
    /// <summary>
    /// How an image is placed in its view.
    /// </summary>
    public enum ViewContentMode
    {
        Center
    }
}
