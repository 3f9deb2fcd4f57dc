using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Pairing of a hearing instrument with a cochlear implant (LEA addresses as Base64).
    /// </summary>
    public class CochlearPairingInfoModel
    {
        public string DeviceID { get; set; }

        public string HIID { get; set; }

        public string BTAddress { get; set; }

        public EarSide EarSide { get; set; }

        public ulong LastFittedID { get; set; }

        public string LeaOwnID { get; set; }

        public string LeaOtherID { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }
    }
}
