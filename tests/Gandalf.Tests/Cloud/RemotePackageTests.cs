/*
 * Serializes remote packages and checks what comes back. A fine-tuning package is serialized and
 * read into a fresh instance. A service request package is serialized and parsed as PackageData,
 * so that its metadata can be inspected directly. The second test shows that a payload is found
 * through its PayloadAssignments entry: the entry's ContainerIndex points into
 * PayloadDataCollection, rather than relying on the order in which entries were added.
 */
using System;
using System.Linq;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using Newtonsoft.Json;
using Xunit;

namespace Gandalf.Tests.Cloud
{
    public class RemotePackageTests
    {
        [Fact]
        public void AFineTuningPackageReadsBackWithItsTypesContentsAndAuthentication()
        {
            // The creation time is fixed with a zero offset, so the equality check after the round
            // trip compares one exact value.
            var created = new DateTimeOffset(2024, 5, 1, 8, 0, 0, TimeSpan.Zero);
            var package = new RemoteFineTuningPackage { PackageDescription = "from the dispenser" };
            package.AddRemoteFineTuningData(new RemoteFineTuningPackageData { RftType = RemotePackageDataTypeRFT.Restore, HearingInstrumentID = "AQI=", PayLoadContent = "restore", CreationTime = created });
            package.AddRemoteFineTuningData(new RemoteFineTuningPackageData { RftType = RemotePackageDataTypeRFT.Update, HearingInstrumentID = "AQI=", PayLoadContent = "update", RFTInitialAuthenticationPackage = "aW5pdA==", RFTFinalAuthenticationPackage = "ZmluYWw=" });

            // Reading into a new instance means every checked value comes from the serialized text
            // alone.
            var read = new RemoteFineTuningPackage();
            read.DeSerializeData(package.SerializeData());

            Assert.Equal("from the dispenser", read.PackageDescription);
            // The contents come back in the order they were added, each with its own type and
            // payload.
            Assert.Equal(new[] { (RemotePackageDataTypeRFT.Restore, "restore"), (RemotePackageDataTypeRFT.Update, "update") },
                         read.PackageContents.Select(c => (c.RftType, c.PayLoadContent)));
            Assert.Equal(created, read.PackageContents[0].CreationTime);
            // The authentication packages and the instrument id survive on the second entry, which
            // is the update entry.
            Assert.Equal(("aW5pdA==", "ZmluYWw=", "AQI="), (read.PackageContents[1].RFTInitialAuthenticationPackage, read.PackageContents[1].RFTFinalAuthenticationPackage, read.PackageContents[1].HearingInstrumentID));
        }

        [Fact]
        public void TheAnswersOfAServiceRequestAreFoundByTheirAssignment()
        {
            var package = new RemoteServicePackage { PackageDescription = "title" };
            package.AddRemoteServiceRequest(new RemoteServiceRequestPackageData { RsrType = RemotePackageDataTypeRSR.ConfigurationCompressed, PayLoadContent = "gain" });
            package.AddRemoteServiceRequest(new RemoteServiceRequestPackageData { RsrType = RemotePackageDataTypeRSR.RsrAnswersXml, PayLoadContent = "answers" });
            package.AddRemoteServiceRequest(new RemoteServiceRequestPackageData { RsrType = RemotePackageDataTypeRSR.RsrXmlWrapper, PayLoadContent = "message" });

            // Parsing the raw JSON bypasses the package class. RsrAnswersXml shows up as the
            // Questionnaire assignment and RsrXmlWrapper as OtherAnswer; the gain entry is not
            // looked up.
            var data = JsonConvert.DeserializeObject<PackageData>(package.SerializeData());
            var answers = data.Metadata.PayloadAssignments.First(x => x.PayLoadType == RsrPackageInfoType.Questionnaire);
            var other = data.Metadata.PayloadAssignments.First(x => x.PayLoadType == RsrPackageInfoType.OtherAnswer);

            Assert.Equal("answers", data.PayloadDataCollection[answers.ContainerIndex].RawData);
            Assert.Equal("message", data.PayloadDataCollection[other.ContainerIndex].RawData);
            // The package description is stored at Metadata.PackageInformation.Description.
            Assert.Equal("title", data.Metadata.PackageInformation.Description);
        }
    }
}
