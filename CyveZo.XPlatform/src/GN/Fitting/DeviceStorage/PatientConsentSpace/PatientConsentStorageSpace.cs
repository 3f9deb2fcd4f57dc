using System;

namespace GN.Fitting.DeviceStorage.PatientConsentSpace
{
    /// <summary>
    /// The fitting software's ids that an instrument keeps for the wearer's consent, in the
    /// storage the app reads from it (word recognition, then audiograms): the HCP user, the store
    /// and the patient, each a GUID of 16 bytes in that order; an id of zeros, or one past the
    /// end, is not stored (null).
    /// </summary>
    public class PatientConsentStorageSpace
    {
        public string HcpId { get; private set; }

        public string StoreId { get; private set; }

        public string PatientGuid { get; private set; }

        public void LoadPatientConsentData(byte[] data)
        {
            HcpId = Id(data, 0);
            StoreId = Id(data, 1);
            PatientGuid = Id(data, 2);
        }

        private static string Id(byte[] data, int index)
        {
            if (data.Length < (index + 1) * 16)
            {
                return null;
            }

            var id = new Guid(data.AsSpan(index * 16, 16));
            return id == Guid.Empty ? null : id.ToString();
        }
    }
}
