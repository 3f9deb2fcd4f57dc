using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// Builds an instance of T asynchronously.
    /// </summary>
    public interface ICreator<T>
    {
        Task<T> CreateInstance();
    }
}
