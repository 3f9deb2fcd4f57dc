using System.Threading.Tasks;

namespace CyveZo.App.Model.Managers
{
    public interface IConnectionStateManager
    {
        Task Initialize();
    }
}
