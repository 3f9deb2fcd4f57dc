/*
 * Pairs a left and a right value of one type; both fields are fixed at construction.
 */
namespace CyveZo.App.Model
{
    public class DataPair<TData>
    {
        public readonly TData Left;
        public readonly TData Right;

        public DataPair(TData left, TData right)
        {
            Left = left;
            Right = right;
        }
    }
}
