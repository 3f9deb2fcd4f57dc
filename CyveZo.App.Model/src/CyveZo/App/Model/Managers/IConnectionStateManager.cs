/*
 * Exposes a single awaitable Initialize step; implementers define what it prepares.
 */
using System.Threading.Tasks;

namespace Model.Managers
{
    public interface IConnectionStateManager
    {
        Task Initialize();
    }
}
