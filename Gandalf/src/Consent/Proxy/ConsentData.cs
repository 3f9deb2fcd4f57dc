/*
 * Supplies ConsentInfo objects by deserializing the JSON text of the bundled consentinfo resource
 * with the serializer shared through DataFileTestBase. Each call parses the text again, so every
 * call yields a new object.
 */
using Model.Consent;

namespace Gandalf.Consent.Proxy
{
    internal class ConsentData : DataFileTestBase
    {
        #region private Fields

        /// <summary>
        /// Backs DataSubfolder and starts as Consent.
        /// </summary>
        private string dataSubFolder = "Consent";

        #endregion

        #region Protected Properties

        protected override string DataSubfolder
        {
            get
            {
                return dataSubFolder;
            }
            set
            {
                dataSubFolder = value;
            }
        }
        #endregion

        internal ConsentInfo RetrieveAndInitializeConsentInfo()
        {
            // Deserialization errors from malformed resource text propagate to the caller.
            return DefaultSerializer.Deserialize<ConsentInfo>(CreateAndInitializeConsentInfoData());
        }

        private string CreateAndInitializeConsentInfoData() {
          return Resources.Consent.consentinfo;
        }
    }
}
