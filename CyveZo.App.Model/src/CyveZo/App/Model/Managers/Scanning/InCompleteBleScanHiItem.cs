namespace Model.Managers.Scanning
{
    /// <summary>
    /// Represents an incomplete pair discovered item
    /// </summary>
    /// <seealso cref="Model.Managers.Scanning.BleScanHiItem" />
    public class InCompleteBleScanHiItem : BleScanHiItem
    {
        /// <summary>
        /// Stands in for a side that was not found. BleScanPair checks for this type to flag that
        /// side as missing.
        /// </summary>
        public InCompleteBleScanHiItem(HearingInstrumentSide side)
            : base(side)
        {
        }
    }
}
