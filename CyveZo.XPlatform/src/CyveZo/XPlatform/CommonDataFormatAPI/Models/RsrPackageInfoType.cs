using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// The <see cref="PayloadAssignment.PayLoadType"/> values of the payloads a reader of a remote
    /// service request package looks for.
    /// </summary>
    public static class RsrPackageInfoType
    {
        /// <summary>The patient's answers to the questionnaire.</summary>
        public const int Questionnaire = (int)RemotePackageDataTypeRSR.RsrAnswersXml;

        /// <summary>The patient's own message.</summary>
        public const int OtherAnswer = (int)RemotePackageDataTypeRSR.RsrXmlWrapper;
    }
}
