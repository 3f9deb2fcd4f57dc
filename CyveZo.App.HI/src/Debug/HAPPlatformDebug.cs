/*
 * Plain containers for a debug snapshot: HIContent holds services and bond information, and each
 * ServiceContent holds its properties. Each PropertyContent carries a handle, name, UUID, raw
 * value and text. The lists start empty, so callers can add to them directly.
 */
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.Platform;
using System.Collections.Generic;

namespace CyveZo.App.HI.Debug
{
    public class HIContent
    {
        public List<ServiceContent> Services { get; set; } = new List<ServiceContent>();

        public TrustedBondInformation boundInformation { get; set; }
    }

    public class PropertyContent
    {
        public int Handle { get; set; }
        public string Name { get; set; }
        public string UUID { get; set; }
        public byte[] Value { get; set; }
        public string Content { get; set; }
    }

    public class ServiceContent
    {
        public string Name { get; set; }
        public string UUID { get; set; }

        public List<PropertyContent> Properties { get; set; } = new List<PropertyContent>(); 
    }
}
