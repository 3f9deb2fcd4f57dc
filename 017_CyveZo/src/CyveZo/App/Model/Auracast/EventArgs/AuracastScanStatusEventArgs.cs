using System;
using CyveZo.App.Model.Auracast.Enums;

namespace CyveZo.App.Model.Auracast.EventArgs
{
    /// <summary>
    /// Carries the scanning status code raised by the Auracast manager.
    /// </summary>
    public class AuracastScanStatusEventArgs : System.EventArgs
    {
        public ScanningStatusCodes Code { get; set; }   
    }
}
