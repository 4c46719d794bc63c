/*
 * Checks that MassIntensityPair.CreateList pairs masses with intensities by index and in order,
 * and that it returns null when the two arrays differ in length.
 */
using MassLynxClassLibrary.Library;
using Xunit;

namespace ClassLibraryTests
{
    public class MassIntensityPairTests
    {
        [Fact]
        public void CreateListPairsInOrderAndRefusesUnequalArrays()
        {
            var pairs = MassIntensityPair.CreateList(new[] { 41f, 43f }, new[] { 999f, 120f });
            Assert.Equal(2, pairs.Count);
            Assert.Equal(43f, pairs[1].Mass);
            Assert.Equal(120f, pairs[1].Intensity);
            Assert.Null(MassIntensityPair.CreateList(new[] { 41f }, new float[0]));
        }
    }
}
