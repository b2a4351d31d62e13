/*
 * Checks how PlanesSearcher finds neighbouring cuts and runs of consecutive cuts over two-energy
 * plane infos, where cut n is planes 2n and 2n+1. xUnit builds a new instance for each test, so
 * plane changes made in one test never reach another.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Xunit;

namespace Plugin.SEM.Tests
{
    public class PlanesSearcherTests
    {
        // Two energies, cuts 0..4 (planes 0..9).
        private readonly Model.Project.SemAcquisitionParameters acq = Helpers.Acq(2, 10);

        private int Neighbour(int cut, SearchDirection direction)
        {
            int nearest;
            // Yields -2 when the searcher reports no neighbour, which no real cut index can be.
            return new PlanesSearcher(acq).GetNeighbourCutIfAvailable(cut, direction, out nearest) ? nearest : -2;
        }

        [Fact]
        public void NeighbourIsTheNearestUndeletedCut()
        {
            Assert.Equal(2, Neighbour(3, SearchDirection.Previous));
            Assert.Equal(2, Neighbour(1, SearchDirection.Next));

            acq.Plane(4).IsDeleted = true;
            acq.Plane(5).IsDeleted = true;
            Assert.Equal(1, Neighbour(3, SearchDirection.Previous));
            Assert.Equal(3, Neighbour(1, SearchDirection.Next));
        }

        [Fact]
        public void NoNeighbourAcrossAChainBreak()
        {
            // Cut 3 is not bound to cut 4: its previous cut stays in reach, its next does not.
            acq.Plane(7).IsBoundToNext = false;
            Assert.Equal(2, Neighbour(3, SearchDirection.Previous));
            Assert.Equal(-2, Neighbour(3, SearchDirection.Next));

            acq.Plane(7).IsBoundToNext = true;
            // Plane 5 is the last plane of cut 2, so leaving it unbound parts cut 3 from its
            // previous cut.
            acq.Plane(5).IsBoundToNext = false;
            Assert.Equal(-2, Neighbour(3, SearchDirection.Previous));
        }

        [Fact]
        public void ConsecutiveCutsNeedUndeletedBoundPlanes()
        {
            var searcher = new PlanesSearcher(acq);
            Assert.True(searcher.HasConsecutiveCuts(4, SearchDirection.Previous, 3));

            // Plane 3 ends cut 1. Breaking its link already fails the check from cut 4, so the
            // three cuts it looks at reach back to cut 1.
            acq.Plane(3).IsBoundToNext = false;
            Assert.False(searcher.HasConsecutiveCuts(4, SearchDirection.Previous, 3));

            acq.Plane(3).IsBoundToNext = true;
            acq.Plane(4).IsDeleted = true;
            Assert.False(searcher.HasConsecutiveCuts(4, SearchDirection.Previous, 3));
        }
    }
}
