/*
 * Checks two EnergyHelper calculations: the order in which energies are handled, and the counts of
 * cuts and slices derived from a tile layer's planes and the job's planned slices.
 */
using Maps.Plugins.Interfaces;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Model.Project;
using Xunit;

namespace Plugin.SEM.Tests
{
    public class EnergyHelperTests
    {
        [Fact]
        public void PermutationPutsTheReferenceEnergyLast()
        {
            Assert.Equal(new[] { 0, 3, 2, 1 }, EnergyHelper.CreateCorrectEnergyPermutation(4, 1));
        }

        [Fact]
        public void AcquiredCutsRangeAndPlannedSlices()
        {
            var layer = new TileLayer("L", 1, 1);
            var acq = Helpers.Acq(3, 0);
            int first, last;
            EnergyHelper.GetAcquiredCutsRange(layer, acq, out first, out last);
            Assert.Equal(new[] { 0, -1 }, new[] { first, last });

            for (var plane = 3; plane < 9; plane++)
                layer.PlaneInfos[plane] = new PlaneInfo(0);
            EnergyHelper.GetAcquiredCutsRange(layer, acq, out first, out last);
            // Planes 3 to 8 at three energies make cuts 1 and 2. With no planes the range is 0 to
            // -1, which holds no cut.
            Assert.Equal(new[] { 1, 2 }, new[] { first, last });

            var job = new VsJobSettings { TotalNumberOfSlices = 5, TotalNumberOfSlicesPerformed = 3 };
            // Six acquired slices plus two cuts still to come (5 - 3), at three energies each,
            // give 6 + 6 = 12.
            Assert.Equal(6 + 2 * 3, EnergyHelper.GetNumberOfAcquiredAndPlannedSlices(layer, acq, job));
        }
    }
}
