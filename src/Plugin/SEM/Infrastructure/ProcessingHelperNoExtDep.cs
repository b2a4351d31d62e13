using System;
using System.Collections.Concurrent;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// The project helper: holds the current project, its settings and the acquisition parameters
    /// registered for each tile layer, and tells when a job setting changes.
    /// </summary>
    public class ProcessingHelperNoExtDep : IProcessingHelperNoExtDep
    {
        public ProcessingHelperNoExtDep(Project currentProject, SemProjectSettings semProjectSettings, SemSettingsService semSettingsService)
        {
            CurrentProject = currentProject;
            SemProjectSettings = semProjectSettings;
            SemSettingsService = semSettingsService;
            semProjectSettings.VsJobSettings.PropertyChanged +=
                (sender, e) => SemProjectSettingsChanged?.Invoke(this, new EventArgs<string>(e.PropertyName));
        }

        public event EventHandler<EventArgs<string>> SemProjectSettingsChanged;

        public SemProjectSettings SemProjectSettings { get; }
        public SemSettingsService SemSettingsService { get; }
        public Project CurrentProject { get; }

        /// <summary>
        /// The acquisition parameters of each tile layer, registered by the host.
        /// </summary>
        public ConcurrentDictionary<ITileLayer, ISemAcquisitionParametersNoExtDep> AcquisitionParameters { get; } =
            new ConcurrentDictionary<ITileLayer, ISemAcquisitionParametersNoExtDep>();

        public ISemAcquisitionParametersNoExtDep GetTilesetParameters(ITileLayer tileLayer)
        {
            return AcquisitionParameters[tileLayer];
        }
    }
}
