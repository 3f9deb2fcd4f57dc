/*
 * Event payload that carries a single scanning status code for Auracast scans.
 */
using System;
using Model.Auracast.Enums;

namespace Model.Auracast.EventArgs
{
    public class AuracastScanStatusEventArgs : System.EventArgs
    {
        public ScanningStatusCodes Code { get; set; }   
    }
}
