using System.Threading.Tasks;

namespace Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public interface ICloudFactoryReset
    {
        /// <summary>
        /// Takes no instrument arguments, unlike the agent method of the same name.
        /// </summary>
        Task<bool> HIFactoryResetAsync();
    }
}
