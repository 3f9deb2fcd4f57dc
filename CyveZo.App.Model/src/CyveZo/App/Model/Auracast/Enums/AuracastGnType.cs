namespace Model.Auracast.Enums
{
    /// <summary>
    /// Specifies the GNtype/subtype used in LE and BIS information
    /// </summary>
    public enum AuracastGnType : byte
    {
        /// <summary>
        /// Byte-backed. Name and Code share 0xE2 and 0xE5 with StreamInformationAuracastGnType.
        /// </summary>
        Undefined               = 0x00,
        Ble                     = 0xE1,
        Name                    = 0xE2,
        Ids                     = 0xE3,
        Bis                     = 0xE4,
        Code                    = 0xE5,
        /// <summary>
        /// 0xE6 is Language here but Metadata in StreamInformationAuracastGnType.
        /// </summary>
        Language                = 0xE6
    }
}
