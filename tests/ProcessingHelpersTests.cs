/*
 * Checks ProcessingHelpers: how GenerateSubstacks splits two-energy planes into sub-stacks of
 * slice indexes, and how FixPlaneInfos fills in acquisition plane infos for a tile layer's planes.
 */
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Xunit;

namespace Plugin.SEM.Tests
{
    public class ProcessingHelpersTests
    {
        private static string Substacks(List<ISemPlaneInfo> planes)
        {
            // Renders each sub-stack as start-end, with r appended when it resets, separated by
            // spaces.
            return string.Join(" ", ProcessingHelpers.GenerateSubstacks(planes, 2, "test")
                .Select(s => $"{s.StartSliceIndex}-{s.EndSliceIndex}{(s.Resets ? "r" : "")}"));
        }

        [Fact]
        public void ConsecutiveBoundCutsFormOneSubStack()
        {
            Assert.Equal("0-5", Substacks(Helpers.Acq(2, 6).ProcessingParameters.PlaneInfos.Values.ToList()));
        }

        [Fact]
        public void GapDeletedPlaneAndIncompleteCutStartANewSubStack()
        {
            var planes = Helpers.Acq(2, 6).ProcessingParameters.PlaneInfos.Values.ToList();

            // Dropping cut 1 whole, dropping only its plane 3, or deleting its plane 2 all leave
            // slices 2 and 3 out. In each case the next run starts without resetting.
            Assert.Equal("0-1 4-5", Substacks(planes.Where(p => p.PlaneIndex / 2 != 1).ToList()));
            Assert.Equal("0-1 4-5", Substacks(planes.Where(p => p.PlaneIndex != 3).ToList()));
            var acq = Helpers.Acq(2, 6);
            acq.Plane(2).IsDeleted = true;
            Assert.Equal("0-1 4-5", Substacks(acq.ProcessingParameters.PlaneInfos.Values.ToList()));
        }

        [Fact]
        public void PlaneNotBoundOnwardsStartsAResettingSubStack()
        {
            var acq = Helpers.Acq(2, 6);
            // Plane 1 ends cut 0, so the run after it is marked as resetting.
            acq.Plane(1).IsBoundToNext = false;

            Assert.Equal("0-1 2-5r", Substacks(acq.ProcessingParameters.PlaneInfos.Values.ToList()));
        }

        [Fact]
        public void FixPlaneInfosAddsOnlyTheMissingPlanes()
        {
            var layer = new TileLayer("L", 1, 1);
            layer.PlaneInfos[0] = new PlaneInfo(0);
            layer.PlaneInfos[1] = new PlaneInfo(0);
            var acq = Helpers.Acq(1, 0);
            // Plane 1 already exists and is unbound. The fix must keep it as it is and only add
            // plane 0, which comes out bound and processed.
            acq.ProcessingParameters.PlaneInfos[1] = new Model.Project.SemPlaneInfo(1, false);

            ProcessingHelpers.FixPlaneInfos(layer, acq);

            Assert.Equal(2, acq.ProcessingParameters.PlaneInfos.Count);
            Assert.False(acq.Plane(1).IsBoundToNext);
            Assert.True(acq.Plane(0).IsBoundToNext && acq.Plane(0).IsProcessed);
        }
    }
}
