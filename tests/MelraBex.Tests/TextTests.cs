using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // S9: validation and text
    public class TextTests
    {
        [Fact]
        public void LevenshteinPercent()
        {
            LevenshteinDistance distance = new LevenshteinDistance();
            Assert.Equal(58, distance.LevenshteinDistancePercent("kitten", "sitting"));
            Assert.Equal(100, distance.LevenshteinDistancePercent("MelraBex", "MelraBex"));
        }
    }
}
