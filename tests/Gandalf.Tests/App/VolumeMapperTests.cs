/*
 * Checks both mappings onto the 1 to 13 scale: slider positions 0, 0.5 and 1 give 1, 7 and 13, and
 * instrument volumes 0, 127, 128 and 255 give 1, 6, 7 and 13.
 */
using Gandalf.Utils;
using Xunit;

namespace Gandalf.Tests.App
{
    public class VolumeMapperTests
    {
        [Fact]
        public void MapsSliderAndInstrumentVolumesToTheOneToThirteenTheScreenShows()
        {
            Assert.Equal(new[] { 1, 7, 13 }, new[] { VolumeMapper.FromSliderToUi(0f), VolumeMapper.FromSliderToUi(0.5f), VolumeMapper.FromSliderToUi(1f) });
            Assert.Equal(new[] { 1, 6, 7, 13 }, new[] { VolumeMapper.FromVolumeToUi(0), VolumeMapper.FromVolumeToUi(127), VolumeMapper.FromVolumeToUi(128), VolumeMapper.FromVolumeToUi(255) });
        }
    }
}
