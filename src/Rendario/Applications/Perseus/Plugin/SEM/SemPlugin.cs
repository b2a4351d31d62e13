using BraroTec.ProcessingService;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;

namespace Rendario.Applications.Perseus.Plugin.SEM
{
    /// <summary>
    /// The start of the plug-in: the host creates it with its project, the folder for processed
    /// data and the processing service's client; it creates the plug-in's parts and joins them.
    /// </summary>
    public class SemPlugin
    {
        public SemPlugin(Project currentProject, string processedDataPath, ProcessingServiceClient processingService)
        {
            ProjectHelper = new ProcessingHelperNoExtDep(currentProject, new SemProjectSettings(), new SemSettingsService());
            ProcessingPlanner = new ProcessingPlannerService(
                new SemProcessingManager(processingService),
                ProjectHelper,
                new DataStorageSettings(processedDataPath));
        }

        public ProcessingHelperNoExtDep ProjectHelper { get; }
        public ProcessingPlannerService ProcessingPlanner { get; }
    }
}
