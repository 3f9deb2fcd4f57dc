/*
 * Event payload that carries a single stream status code for Auracast streams.
 */
using System;
using Model.Auracast.Enums;

namespace Model.Auracast.EventArgs
{
    public class AuracastStreamStatusEventArgs : System.EventArgs
    {
        public StreamStatusCodes Code { get; set; } 
    }
}
