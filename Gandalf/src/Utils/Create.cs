using System.Threading.Tasks;

namespace Gandalf.Utils
{
    /// <summary>
    /// Creates a manager instance asynchronously.
    /// </summary>
    public delegate Task<object> Create();
}
