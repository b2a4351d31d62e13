/*
 * Runs the plug-in the way a host would during a serial sectioning job. It builds a 2 x 2 tile
 * layer, creates the plug-in over a temp folder and a processing service client, and registers
 * acquisition parameters for the layer. It then hands every tile of every plane to the processing
 * planner, cut by cut. The job settings and the shared running flag are updated around that loop,
 * and afterwards the planner is asked once more about the last cut. Finally the tasks the service
 * received are counted by type name.
 */
using System;
using System.IO;
using System.Linq;
using BraroTec.ProcessingService;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM;

namespace Example
{
    /// <summary>
    /// Does the host's part: starts the plug-in, acquires 4 cuts of a 2 x 2 tile layer at 3
    /// energies and prints how many tasks of each kind the processing service received.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var processingService = new ProcessingServiceClient();
            var layer = new TileLayer("Layer", 2, 2) { TilePixelWidth = 1024, TilePixelHeight = 768, OverlapX = 0.1, OverlapY = 0.1 };
            var plugin = new SemPlugin(new Project { DisplayName = "Project" }, Path.Combine(Path.GetTempPath(), "processed"), processingService);

            plugin.ProjectHelper.SemSettingsService.Settings.Processing.LiveTrackerEnabled = true;
            var acq = new SemAcquisitionParameters
            {
                IsSelectedForAcquisition = true,
                ProcessingParameters = new ProcessingParameters { ProcessAfterAcquisition = true, Registration = true, Deconvolution = true }
            };
            // With 3 used energies and reference index 1, the energy order is [0, 2, 1]: index 1
            // is swapped with the last, so the reference energy comes last in each cut.
            acq.MeaSettings.NumberOfEnergyLevels = acq.MeaSettings.NumberOfUsedEnergyLevels = 3;
            acq.MeaSettings.UsedEnergiesReferenceEnergyIndex = 1;
            plugin.ProjectHelper.AcquisitionParameters[layer] = acq;

            VsJobSettings job = plugin.ProjectHelper.SemProjectSettings.VsJobSettings;
            job.TotalNumberOfSlices = 4;
            PublicStates.S.SBFIJob_IsRunning.Value = true;
            for (var cut = 0; cut < job.TotalNumberOfSlices; cut++)
            {
                // This is set before the cut's planes are handed over. EnergyHelper counts planned
                // slices as (TotalNumberOfSlices - TotalNumberOfSlicesPerformed) * used energies,
                // added to the planes already in PlaneInfos.
                job.TotalNumberOfSlicesPerformed = cut + 1;
                foreach (int energy in EnergyHelper.CreateCorrectEnergyPermutation(3, 1))
                {
                    // Planes are numbered cut by cut, so cut 2, energy 1 gives plane 7.
                    int plane = cut * 3 + energy;
                    for (var row = 0; row < layer.Rows; row++)
                    {
                        for (var column = 0; column < layer.Columns; column++)
                        {
                            ((Tile)layer.Tiles[column, row]).Acquired = true;
                            layer.PlaneInfos[plane] = new PlaneInfo(cut * 50e-9);
                            acq.ProcessingParameters.PlaneInfos[plane] = new SemPlaneInfo(plane);
                            plugin.ProcessingPlanner.ProcessTileIfRequired(layer, new Pair<int>(column, row), plane, $"plane{plane}_x{column}_y{row}.tif", 0);
                        }
                    }
                }
            }
            PublicStates.S.SBFIJob_IsRunning.Value = false;
            plugin.ProcessingPlanner.EnqueueTasksForLastCutOnceMoreIfNeeded(layer, false, false);

            foreach (var kind in processingService.ReceivedTasks.GroupBy(t => t.GetType().Name))
                Console.WriteLine($"{kind.Key}: {kind.Count()}");
        }
    }
}
