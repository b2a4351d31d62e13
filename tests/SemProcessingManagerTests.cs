/*
 * xUnit tests of SemProcessingManager against a ProcessingServiceClient whose ReceivedTasks list
 * shows what the manager handed over and in what order. Each test gets its own manager, which the
 * constructor suspends, so queued tasks pile up until ResumeProcessing sends them. The tests cover
 * priority ordering, dropping of nulls, aborting by layer and task type, stack updates, exclusive
 * layer access and tileset clean-up paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BraroTec.ProcessingService;
using BraroTec.ProcessingService.TaskDefinitions;
using BraroTec.ProcessingService.TaskDefinitions.DataStructures;
using BraroTec.ProcessingService.TaskDefinitions.Enums;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Xunit;

namespace Plugin.SEM.Tests
{
    public class SemProcessingManagerTests
    {
        private readonly ProcessingServiceClient service = new ProcessingServiceClient();
        private readonly SemProcessingManager manager;
        private readonly TileLayer first = new TileLayer("A", 1, 1), second = new TileLayer("B", 1, 1), third = new TileLayer("C", 1, 1);

        public SemProcessingManagerTests()
        {
            manager = new SemProcessingManager(service);
            // While suspended, queued tasks stay in the manager; tests that expect immediate
            // delivery call ResumeProcessing first.
            manager.SuspendProcessing();
        }

        /// <summary>
        /// The params array becomes the queued list as given, so a null argument arrives as a null
        /// entry.
        /// </summary>
        private void Add(TileLayer layer, TaskPriority priority, params TaskParameters[] tasks)
        {
            manager.AddTasksToQueue(layer, new List<TaskParameters>(tasks), priority);
        }

        [Fact]
        public void WaitingTasksGoHighestPriorityFirstOnceResumedAndNullsNever()
        {
            Add(first, TaskPriority.VeryLow, new LiveTrackerTaskParameters());
            // This null entry must never reach the service.
            Add(first, TaskPriority.Low, null, new SliceCleanUpTaskParameters());
            Add(second, TaskPriority.High, new TileStackRegistrationTaskParameters(), new DeconvolutionTaskParameters());
            Assert.Empty(service.ReceivedTasks);

            manager.ResumeProcessing();

            // The High batch comes first in its own add order, then Low, then VeryLow, with the
            // null gone.
            Assert.Equal("TileStackRegistration,Deconvolution,SliceCleanUp,LiveTracker", Helpers.Kinds(service.ReceivedTasks));
        }

        [Fact]
        public async Task AbortRemovesTheLayersTasksOrOnlyThoseOfTheType()
        {
            Add(first, TaskPriority.High, new TileStackRegistrationTaskParameters(), new HybridLdmFeedTaskParameters());
            Add(second, TaskPriority.High, new HybridLdmFeedTaskParameters());
            Add(third, TaskPriority.High, new StitchingAndStackRegistrationTaskParameters());

            // Only the first layer's HybridLdmFeed task is removed; its TileStackRegistration and
            // the second layer's HybridLdmFeed stay, while the next call clears everything of the
            // third layer.
            await manager.AbortTasksForTileLayerAsync(first, typeof(HybridLdmFeedTaskParameters));
            await manager.AbortTasksForTileLayerAsync(third);
            manager.ResumeProcessing();

            Assert.Equal("TileStackRegistration,HybridLdmFeed", Helpers.Kinds(service.ReceivedTasks));
        }

        [Fact]
        public void UpdateSetsTheStackOnlyOnTheNamedKindsOfTheLayer()
        {
            var registration = new TileStackRegistrationTaskParameters();
            var stitching = new StitchingAndStackRegistrationTaskParameters();
            var otherLayers = new TileStackRegistrationTaskParameters();
            Add(first, TaskPriority.High, registration, stitching);
            Add(second, TaskPriority.High, otherLayers);
            var stack = new Stack();

            // Kinds are given by the parameter type's Name, so only the first layer's registration
            // task gets the stack.
            manager.UpdateTasksForTileLayer(first, new List<string> { typeof(TileStackRegistrationTaskParameters).Name }, stack);

            Assert.Same(stack, registration.Stack);
            Assert.Null(stitching.Stack);
            Assert.Null(otherLayers.Stack);
        }

        [Fact]
        public async Task ExclusiveAccessWaitsForTheHolderWhoseCallsGoThrough()
        {
            manager.ResumeProcessing();
            var access = manager.GetExclusiveAccess(first);
            // The holder's own call passes its access object and reaches the service at once.
            manager.AddTasksToQueue(first, new List<TaskParameters> { new LiveTrackerTaskParameters() }, accessObject: access);
            Assert.Single(service.ReceivedTasks);

            var waiting = Task.Run(() => manager.GetExclusiveAccess(first));
            // A second claim on the same layer must still be blocked after 300 ms.
            Assert.NotSame(waiting, await Task.WhenAny(waiting, Task.Delay(300)));
            // A claim on another layer is granted even while the first is held.
            manager.GetExclusiveAccess(second).Dispose();

            access.Dispose();
            // Disposing the holder's access releases the waiting claim within five seconds.
            Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(5000)));
        }

        [Fact]
        public void TilesetCleanUpTaskNamesTheTilesetsFolders()
        {
            manager.ResumeProcessing();
            manager.AddTilesetCleanUpTask(first, ProcessingTaskCreatorTests.Holder(0, 0, 0, 0));

            var task = (TileSetCleanUpTaskParameters)Assert.Single(service.ReceivedTasks);
            // These are the folders the manager builds from the holder that
            // ProcessingTaskCreatorTests.Holder returns.
            string tileset = Path.Combine("data", "T", "Vs1");
            Assert.Equal(Path.Combine(tileset, "Stitching"), task.HybridLdmFileDirectoryPath);
            Assert.Equal(Path.Combine(tileset, "RawStream"), task.LiveTrackingDirectoryPath);
            Assert.Equal(tileset, task.ProcessedDirectoryPath);
        }
    }
}
