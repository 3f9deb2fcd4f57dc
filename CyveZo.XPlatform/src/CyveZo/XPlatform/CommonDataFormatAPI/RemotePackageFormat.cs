/*
 * Converts lists of payload items to and from the shared package JSON. Serialize turns each item
 * into a JObject and splits it: PayLoadContent and the authentication fields go into a PayloadData
 * container, the named type property becomes PayLoadType, and the rest goes into a
 * PayloadAssignment with the same ContainerIndex. Deserialize merges them back into one object per
 * assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    /// <summary>
    /// Writes and reads the <see cref="PackageData"/> form that all remote packages share. Of each
    /// payload item, PayLoadContent becomes the container's RawData, the RFT authentication
    /// packages travel with it, the item's type property becomes PayLoadType, and the rest
    /// describes the payload in its assignment.
    /// </summary>
    internal static class RemotePackageFormat
    {
        private const string Content = "PayLoadContent";

        private static readonly string[] ContainerFields = { "RFTInitialAuthenticationPackage", "RFTFinalAuthenticationPackage" };

        internal static string Serialize<T>(string description, IEnumerable<T> contents, string typeProperty)
        {
            var package = new PackageData
            {
                Metadata = new PackageMetadata
                {
                    PackageInformation = new PackageInformation { CreationTime = DateTimeOffset.UtcNow, Description = description },
                    PayloadAssignments = new List<PayloadAssignment>(),
                },
                PayloadDataCollection = new List<PayloadData>(),
            };

            foreach (var item in contents)
            {
                var fields = JObject.FromObject(item);
                // The index is the container's position in the list, so the first item gets 0, the
                // second 1, and so on.
                var index = package.PayloadDataCollection.Count;
                var payload = new PayloadData { ContainerIndex = index, RawData = (string)fields[Content], Details = new Dictionary<string, JToken>() };
                // Only authentication fields that exist on the item's type are copied, so other
                // payload types add none.
                foreach (var name in ContainerFields.Where(n => fields[n] != null))
                {
                    payload.Details[name] = fields[name];
                }

                // Enums serialise as numbers here, so the cast yields the enum's value. If the
                // property does not exist, the cast throws.
                var type = (int)fields[typeProperty];
                // Removing these leaves only descriptive fields for the assignment, so no value is
                // written twice.
                foreach (var name in ContainerFields.Append(Content).Append(typeProperty))
                {
                    fields.Remove(name);
                }

                package.Metadata.PayloadAssignments.Add(new PayloadAssignment
                {
                    ContainerIndex = index,
                    PayLoadType = type,
                    Details = fields.Properties().ToDictionary(p => p.Name, p => p.Value),
                });
                package.PayloadDataCollection.Add(payload);
            }

            return JsonConvert.SerializeObject(package);
        }

        internal static List<T> Deserialize<T>(string data, string typeProperty, out string description)
        {
            // A JSON null gives a null package, which the null-conditional chain turns into an
            // empty list and a null description.
            var package = JsonConvert.DeserializeObject<PackageData>(data);
            description = package?.Metadata?.PackageInformation?.Description;

            var contents = new List<T>();
            foreach (var assignment in package?.Metadata?.PayloadAssignments ?? new List<PayloadAssignment>())
            {
                var fields = new JObject();
                foreach (var detail in assignment.Details ?? new Dictionary<string, JToken>())
                {
                    fields[detail.Key] = detail.Value;
                }

                // Matches by ContainerIndex, not by position. When no container matches, the item
                // gets a null PayLoadContent and no authentication fields.
                var payload = package.PayloadDataCollection?.FirstOrDefault(p => p.ContainerIndex == assignment.ContainerIndex);
                // Container fields are written after the assignment's, so on a shared key the
                // container's value wins.
                foreach (var detail in payload?.Details ?? new Dictionary<string, JToken>())
                {
                    fields[detail.Key] = detail.Value;
                }

                fields[Content] = payload?.RawData;
                fields[typeProperty] = assignment.PayLoadType;
                contents.Add(fields.ToObject<T>());
            }

            return contents;
        }
    }
}
