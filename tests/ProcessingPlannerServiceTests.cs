/*
 * Runs the plug-in's processing planner end to end against the service stub, checking which tasks
 * reach the service, in what order and for which cuts. Acquire fills the layer and the acquisition
 * parameters with planes, Process feeds one raw image to the planner, and each test then reads the
 * stub's ReceivedTasks. Setting IsProcessingSuspended holds tasks back from the service. Several
 * tests use this to act on queued tasks (abort, update) before resuming and checking what arrives.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BraroTec.ProcessingService;
using BraroTec.ProcessingService.TaskDefinitions;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM;
using Xunit;

namespace Plugin.SEM.Tests
{
    /// <summary>
    /// Each planner job through the start, as the host uses it, on a tile layer of 3 columns and 2
    /// rows at two energies (reference 1) with registration and deconvolution on.
    /// </summary>
    public class ProcessingPlannerServiceTests
    {
        /// <summary>
        /// Records every task the planner hands on, so tests read the outcome from ReceivedTasks.
        /// </summary>
        private readonly ProcessingServiceClient service = new ProcessingServiceClient();
        private readonly SemPlugin plugin;
        private readonly TileLayer layer = new TileLayer("L", 3, 2) { TilePixelWidth = 100, TilePixelHeight = 100, OverlapX = 0.25, OverlapY = 0.5 };
        private readonly SemAcquisitionParameters acq = Helpers.Acq(2, 0);
        private readonly ProcessingParameters parameters;

        public ProcessingPlannerServiceTests()
        {
            // The flag is static and outlives a test, so each test starts with the job stopped.
            PublicStates.S.SBFIJob_IsRunning.Value = false;
            plugin = new SemPlugin(new Project { DisplayName = "P" }, "data", service);
            parameters = (ProcessingParameters)acq.ProcessingParameters;
            parameters.ProcessAfterAcquisition = parameters.Registration = parameters.Deconvolution = true;
            acq.MeaSettings.NumberOfEnergyLevels = 2;
            acq.MeaSettings.UsedEnergiesReferenceEnergyIndex = 1;
            acq.IsSelectedForAcquisition = true;
            plugin.ProjectHelper.AcquisitionParameters[layer] = acq;
        }

        /// <summary>
        /// Marks every tile acquired and adds two planes per cut, one per energy, to both the layer
        /// and the acquisition parameters.
        /// </summary>
        private void Acquire(int cuts)
        {
            foreach (Tile tile in layer.Tiles)
                tile.Acquired = true;
            for (var plane = 0; plane < cuts * 2; plane++)
            {
                layer.PlaneInfos[plane] = new PlaneInfo(0);
                parameters.PlaneInfos[plane] = new SemPlaneInfo(plane);
            }
        }

        private void Process(int x, int y, int plane) => plugin.ProcessingPlanner.ProcessTileIfRequired(layer, new Pair<int>(x, y), plane, "image.tif", 0);

        private void Suspend(bool suspended) => plugin.ProjectHelper.SemProjectSettings.VsJobSettings.IsProcessingSuspended = suspended;

        private string Received() => Helpers.Kinds(service.ReceivedTasks);

        private int[] Cuts() => service.ReceivedTasks.Select(t => ((VsTaskParameters)t).CutIndex).ToArray();

        [Fact]
        public void ProcessTileQueuesLiveTrackerAtTheFirstReferenceTileAndRawImageTasksOnlyWhenAsked()
        {
            plugin.ProjectHelper.SemSettingsService.Settings.Processing.LiveTrackerEnabled = true;
            parameters.ProcessAfterAcquisition = false;
            Acquire(1);
            for (var plane = 0; plane < 2; plane++)
                for (var x = 0; x < 3; x++)
                    for (var y = 0; y < 2; y++)
                        Process(x, y, plane);
            // With processing after acquisition off, all twelve images together bring just one
            // task, the live tracker.
            Assert.Equal("LiveTracker", Received());

            parameters.ProcessAfterAcquisition = true;
            acq.IsMapsTileset = true;
            // With IsMapsTileset set, the last tile of the reference plane still adds nothing.
            Process(2, 1, 1);
            Assert.Equal("LiveTracker", Received());

            acq.IsMapsTileset = false;
            Process(2, 1, 1);
            // Only one cut exists, so the last tile brings a deconvolution substitute rather than
            // deconvolutions, and no second live tracker.
            Assert.Equal("LiveTracker,TileStackRegistration,DeconvolutionSubstitute,StitchingAndStackRegistration", Received());
        }

        [Fact]
        public async Task SimulationPlansTheAcquiredCutsSkippingProcessedPlanesWhenOnlyMissing()
        {
            Acquire(2);
            ((SemPlaneInfo)parameters.PlaneInfos[0]).IsProcessed = ((SemPlaneInfo)parameters.PlaneInfos[1]).IsProcessed = true;

            // A cut plans a registration per tile, a deconvolution substitute and a stitching.
            await plugin.ProcessingPlanner.SimulateAcquisitionAsync(layer);
            // Cut 0's planes are marked processed, so the default run sends only cut 1's eight
            // tasks.
            Assert.Equal(Enumerable.Repeat(1, 8), Cuts());

            await plugin.ProcessingPlanner.SimulateAcquisitionAsync(layer, onlyMissing: false);
            // With onlyMissing false, both cuts are planned again, cut 0 first, after the eight
            // tasks already received.
            Assert.Equal(Enumerable.Repeat(1, 8).Concat(Enumerable.Repeat(0, 8)).Concat(Enumerable.Repeat(1, 8)), Cuts());
        }

        [Fact]
        public async Task AbortedSimulationLeavesNoTaskOfTheLayerQueued()
        {
            Acquire(2);
            // While processing is suspended, planned tasks stay with the planner, so the abort can
            // still take them back.
            Suspend(true);
            await plugin.ProcessingPlanner.SimulateAcquisitionAsync(layer);
            Task running = plugin.ProcessingPlanner.SimulateAcquisitionAsync(layer, onlyMissing: false);

            // The abort must end the unawaited run and drop the first run's tasks. On resuming,
            // nothing reaches the service.
            await plugin.ProcessingPlanner.AbortAcquisitionSimulationAsync(layer);
            Suspend(false);

            Assert.True(running.IsCompleted);
            Assert.Empty(service.ReceivedTasks);
        }

        [Fact]
        public void PrematureStopRestitchesTheLastAndThePreviousCut()
        {
            Acquire(3);
            // With three cuts, the last cut (2) and the one before it are stitched again. No other
            // kind of task is queued.
            plugin.ProcessingPlanner.EnqueueTasksForLastCutOnceMoreIfNeeded(layer, true, false);
            Assert.Equal("StitchingAndStackRegistration,StitchingAndStackRegistration", Received());
            Assert.Equal(new[] { 1, 2 }, Cuts());
            var stitching = (StitchingAndStackRegistrationTaskParameters)service.ReceivedTasks[0];
            // The stitching carries the layer's 3 by 2 grid and its overlaps.
            Assert.Equal(new[] { 3, 2, 0.25, 0.5 }, new[] { stitching.NumTilesX, stitching.NumTilesY, stitching.TileSetOverlapX, stitching.TileSetOverlapY });
        }

        [Fact]
        public void QueuedTasksTakeTheAcquiredStackOnceTheJobStops()
        {
            VsJobSettings job = plugin.ProjectHelper.SemProjectSettings.VsJobSettings;
            job.TotalNumberOfSlices = 3;
            job.TotalNumberOfSlicesPerformed = 1;
            // While the job runs, the stack spans acquired and planned slices: 2 acquired planes
            // plus (3 - 1) cuts at 2 energies gives slices 0 to 5.
            PublicStates.S.SBFIJob_IsRunning.Value = true;
            Acquire(1);
            Suspend(true);
            Process(2, 1, 1);

            PublicStates.S.SBFIJob_IsRunning.Value = false;
            // Once the job stops, this call adds no task here but is expected to cut the held
            // registration and stitching back to the acquired slices 0 to 1.
            plugin.ProcessingPlanner.EnqueueTasksForLastCutOnceMoreIfNeeded(layer, false, false);
            Suspend(false);

            // The deconvolution substitute is not among the kinds updated.
            Assert.Equal("1,5,1", string.Join(",", service.ReceivedTasks.Select(t => ((VsTaskParameters)t).Stack.Last().EndSliceIndex)));
        }

        [Theory]
        [InlineData(6, 5, "Deconvolution,Deconvolution,Deconvolution,Deconvolution,Deconvolution,Deconvolution,StitchingAndStackRegistration,StitchingAndStackRegistration")]
        [InlineData(3, 2, "DeconvolutionSubstitute,StitchingAndStackRegistration,DeconvolutionSubstitute,StitchingAndStackRegistration")]
        public void NeighboursAreDeconvolvedOnlyAfterThreeConsecutiveCuts(int cuts, int cut, string kinds)
        {
            // Six cuts give six tile deconvolutions for one cut plus two stitchings. Three cuts
            // are too few, so each of two cuts gets a substitute and a stitching.
            Acquire(cuts);
            plugin.ProcessingPlanner.EnqueueTasksForNeighborsReprocessing(layer, cut);
            Assert.Equal(kinds, Received());
        }

        [Fact]
        public void CleanUpTasksNameTheirSlicesAndPaths()
        {
            Acquire(3);
            plugin.ProcessingPlanner.EnqueueTaskForPlaneCleanup(layer, 2);
            plugin.ProcessingPlanner.EnqueueTaskForTilesetCleanup(layer);
            plugin.ProcessingPlanner.EnqueueTaskForLiveTrackerPlaneCleanup(layer, 2);

            var tasks = service.ReceivedTasks;
            var slice = (SliceCleanUpTaskParameters)tasks[0];
            // Cut 2 at two energies is slices 4 and 5.
            Assert.Equal(new[] { 4, 5 }, new[] { slice.StartSliceIndex, slice.EndSliceIndex });
            Assert.Equal("P", slice.ProjectName);
            Assert.Equal(Path.Combine("data", "L", "Vs1"), ((TileSetCleanUpTaskParameters)tasks[1]).ProcessedDirectoryPath);
            var liveTracker = (LiveTrackerSliceCleanUpTaskParameters)tasks[2];
            // The live-tracker plane is the reference energy of cut 2: 2 x 2 + 1 = 5.
            Assert.Equal(5, liveTracker.SliceIndex);
            Assert.Equal(Path.Combine("data", "L", "Vs1", "RawStream", "slice00005_ch0_x0_y0.tif"), liveTracker.FilePathToDelete);
        }

        [Fact]
        public void AbortHybridFileGenerationRemovesOnlyTheHybridFeedTasks()
        {
            plugin.ProjectHelper.SemSettingsService.Settings.Processing.AmiraPrecomputeEnabled = true;
            Acquire(1);
            Suspend(true);
            Process(2, 1, 1);
            plugin.ProcessingPlanner.AbortHybridFileGeneration(layer);
            Suspend(false);
            // The three other tasks held while suspended still reach the service after the abort.
            Assert.Equal("TileStackRegistration,DeconvolutionSubstitute,StitchingAndStackRegistration", Received());
        }

        [Fact]
        public void ChangingIsProcessingSuspendedSuspendsAndResumesProcessing()
        {
            Acquire(1);
            Suspend(true);
            Process(2, 1, 1);
            Assert.Empty(service.ReceivedTasks);

            // Setting the flag alone releases the three held tasks; no other call is made.
            Suspend(false);
            Assert.Equal(3, service.ReceivedTasks.Count);
        }
    }
}
