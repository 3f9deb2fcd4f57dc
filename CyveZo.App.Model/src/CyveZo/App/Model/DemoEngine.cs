/*
 * Defines the JSON-mapped description of a demo hearing instrument and its programs, and expands a
 * loaded configuration into a full program table. LoadDemoModeConfiguration(string) deserializes
 * the text with Newtonsoft.Json and passes the result to the object overload. That overload
 * requires exactly ten program descriptors. It then inserts placeholder entries so that each list
 * position equals its program index, from 0 to 31. The expansion changes the given configuration
 * in place, so it can succeed only once per object: a second call finds 32 entries and throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using CyveZo.App.Accessory;

namespace Model
{
    public class DemoHearingInstrumentDescriptor
    {
        [JsonProperty] public uint DeviceId { get; set; }

        [JsonProperty] public string ModelNumber { get; set; } = "";

        [JsonProperty] public string DeviceName { get; set; } = "";

        /// <summary>
        /// Null until JSON fills it. After LoadDemoModeConfiguration it holds 32 entries, and each
        /// entry's position equals its program index.
        /// </summary>
        [JsonProperty] public List<DemoProgramDescriptor> DemoProgramDescriptors = null;

        /// <summary>
        /// Used when the JSON omits the value. HIPlatformBindingDemo turns it into the current
        /// volume of the instrument's default volumes.
        /// </summary>
        [JsonProperty] public byte DefaultAttenuation { get; set; } = 170;

        public override string ToString()
        {
            return
                $"(ModelNumber: '{ModelNumber}', DeviceId: {DeviceId}, DeviceName: '{DeviceName}', DefaultAttenuation: {DefaultAttenuation}, DemoProgramDescriptors: {string.Join(", ", DemoProgramDescriptors)})";
        }
    }

    public class DemoModeConfiguration
    {
        [JsonProperty] public int Version { get; set; }

        [JsonProperty] public DemoHearingInstrumentDescriptor DemoHearingInstrumentDescriptor = null;

        [JsonProperty] public List<DemoAccessoryDescriptor> DemoAccessoryDescriptors = null;

        public override string ToString()
        {
            // Accessory descriptors are not included in this text.
            return
                $"(Version: {Version}, DemoHearingInstrumentDescriptor: {DemoHearingInstrumentDescriptor})";
        }

        [SuppressMessage("ReSharper", "InvertIf")]
        public static DemoModeConfiguration LoadDemoModeConfiguration(
            DemoModeConfiguration demoModeConfiguration)
        {
            DemoHearingInstrumentDescriptor hearingInstrumentDescriptor =
                demoModeConfiguration.DemoHearingInstrumentDescriptor;
            // Precondition: the JSON lists ten descriptors, meant for program indices 0-3 and
            // 5-10. If the descriptor or its list is null, this dereference throws before the
            // count is checked.
            if (hearingInstrumentDescriptor.DemoProgramDescriptors.Count != 10)
            {
                throw new ArgumentException(
                    "Demo mode configuration must contain definitions for all programs except index 4 + 11-31 not used)");
            }

            // Inserting at 4 shifts the last six given entries up, so the ten sit at 0-3 and 5-10
            // and the list has 11 entries. Each insert after this one uses an index equal to the
            // current count, so it appends.
            hearingInstrumentDescriptor.DemoProgramDescriptors.Insert(4,
                new DemoProgramDescriptor
                {
                    Index = ProgramIndex.NotUsed
                });
            hearingInstrumentDescriptor.DemoProgramDescriptors.Insert(11,
                new DemoProgramDescriptor
                {
                    Index = ProgramIndex.NotUsedA
                });
            hearingInstrumentDescriptor.DemoProgramDescriptors.Insert(12,
                new DemoProgramDescriptor
                {
                    Index = ProgramIndex.NotUsedB
                });
            hearingInstrumentDescriptor.DemoProgramDescriptors.Insert(13,
                new DemoProgramDescriptor
                {
                    Index = ProgramIndex.NotUsedC
                });
            hearingInstrumentDescriptor.DemoProgramDescriptors.Insert(14,
                new DemoProgramDescriptor
                {
                    Index = ProgramIndex.NotUsedD
                });
            hearingInstrumentDescriptor.DemoProgramDescriptors.Insert(15,
                new DemoProgramDescriptor
                {
                    Index = ProgramIndex.AutoPhone_BTB
                });
            // Enum.Parse accepts the number as text, so i = 16 yields the ProgramIndex value 16.
            // When the loop ends the list holds 32 entries.
            for (int i = 16; i < 32; i++)
            {
                var index = (ProgramIndex) Enum.Parse(typeof(ProgramIndex), i.ToString());
                hearingInstrumentDescriptor.DemoProgramDescriptors.Insert(i, new DemoProgramDescriptor
                {
                    Index = index
                });
            }
            
            return demoModeConfiguration;
        }
        
        public static DemoModeConfiguration LoadDemoModeConfiguration(
            string demoModeConfigurationJson)
        {
            // Every call builds a fresh object, so the one-time expansion never meets a list that
            // was already expanded.
            DemoModeConfiguration demoModeConfiguration = JsonConvert.DeserializeObject<DemoModeConfiguration>(demoModeConfigurationJson);
            return LoadDemoModeConfiguration(demoModeConfiguration);
        }

        private const int UnusedProgramCount = 22;//Program indexes 4,11-31 are not used
    }

    public class DemoProgramDescriptor
    {
        [JsonProperty] public ProgramIndex Index { get; set; }

        [JsonProperty] public bool IsFitted { get; set; }

        [JsonProperty] public uint EnvironmentId { get; set; }

        /// <summary>
        /// The Name and Category defaults show on the placeholder entries, because
        /// LoadDemoModeConfiguration sets only Index on them.
        /// </summary>
        [JsonProperty] public string Name { get; set; } = "N/A";

        [JsonProperty] public ProgramCategory Category { get; set; } = ProgramCategory.NoDevice;

        [JsonProperty] public ProgramInputMode InputMode { get; set; }

        [JsonProperty] public ProgramAccessoryType AccessoryType { get; set; }

        /// <summary>
        /// Maps feature names to value names. HIPlatformBindingDemo resolves the names it knows to
        /// standard-feature slots and ignores the others.
        /// </summary>
        [JsonProperty] public Dictionary<string, string> StandardFeatures = null;

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("(");
            sb.Append(
                $"Index: {Index}, IsFitted: {IsFitted}, EnvironmentId: {EnvironmentId}, InputMode: {InputMode}, Name: '{Name}', Category: {Category}, AccessoryType: {AccessoryType}");
            sb.Append(", StandardFeatures: ");
            if (StandardFeatures != null)
            {
                sb.Append("{");
                sb.Append(string.Join(", ", StandardFeatures.Select(kv => $"'{kv.Key}'='{kv.Value}'")));
                sb.Append("}");
            }
            else
            {
                sb.Append("null");
            }

            sb.Append(")");
            return sb.ToString();
        }
    }
}
