/*
 * Exposes the build timestamp stored in the embedded resource "BuildInfo.json". The resource is
 * loaded and deserialized only on first access to TimeStampUtc, through a lazily created
 * BuildInfoData, and the result is then reused. Any bytes in front of the first '{' are skipped
 * before the JSON is parsed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

public static class BuildInfo
{
    /// <summary>
    /// Lazy runs the factory once, on the first read of Value, so the resource is read at most once
    /// per process.
    /// </summary>
    private static readonly Lazy<BuildInfoData> _data = new Lazy<BuildInfoData>(BuildInfoDataFactory);

    private static BuildInfoData BuildInfoDataFactory()
    {
        var stream = typeof(BuildInfo).GetTypeInfo().Assembly.GetManifestResourceStream("BuildInfo.json");

        // Moves the stream to the first '{' so that leading bytes such as a byte order mark do not
        // reach the JSON parser.
        stream.SkipBOM();
        
        var settings = new DataContractJsonSerializerSettings()
        {
            DateTimeFormat = new DateTimeFormat("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
        };
        
        var serializer = new DataContractJsonSerializer(typeof(BuildInfoData), settings);
        
        return serializer.ReadObject(stream) as BuildInfoData;
    }
    
    [DataContract]
    private class BuildInfoData
    {
        [DataMember]
        public DateTime TimeStamp { get; set; }
    }
    
    private static void SkipBOM(this Stream stream)
    {
        int r;
        while ((r = stream.ReadByte()) != -1)
        {
            if (r == '{')
            {
                // Steps back one byte so that the '{' just consumed stays in the stream for the
                // serializer.
                stream.Seek(-1, SeekOrigin.Current);
                return;
            }
        }

        // If no '{' is found, the stream is rewound to its start.
        stream.Seek(0, SeekOrigin.Begin);
    }
    
    public static DateTime TimeStampUtc { get { return _data.Value.TimeStamp; } }
}
