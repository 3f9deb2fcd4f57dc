/*
 * Declares checking the bond state and creating a bond from a BLE scan pair.
 */
using System.Threading.Tasks;
using Model.Managers.Scanning;

namespace Gandalf.Managers.BondManager
{
    public interface IBondingManager
    {
        bool IsBondStateCorrect();
        Task CreateBond(BleScanPair scanPair);
    }
}
