namespace Model
{
/// <summary>
/// Generic pair containing a left and right data elements.
/// </summary>
/// <typeparam name="TData">The type of data.</typeparam>
public class DataPair<TData>
{
    /// <summary>
    /// Gets the left data element.
    /// </summary>
    public readonly TData Left;
    /// <summary>
    /// Gets the right data element.
    /// </summary>
    public readonly TData Right;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataPair{TData}"/> class.
    /// </summary>
    /// <param name="left">The left data element.</param>
    /// <param name="right">The right data element.</param>
    public DataPair(
    TData left,
    TData right)
    {
    // Left and Right are readonly fields, so the pair cannot be re-pointed after construction.
    Left = left;
    Right = right;
    }
}
}
