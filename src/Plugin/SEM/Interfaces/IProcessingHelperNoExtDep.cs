using System;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Gives the processing planner the current project, its settings and the acquisition
    /// parameters of each tile layer.
    /// </summary>
    public interface IProcessingHelperNoExtDep
    {
        /// <summary>
        /// Raised with the name of the project setting that changed.
        /// </summary>
        event EventHandler<EventArgs<string>> SemProjectSettingsChanged;

        SemProjectSettings SemProjectSettings { get; }
        SemSettingsService SemSettingsService { get; }
        Project CurrentProject { get; }

        ISemAcquisitionParametersNoExtDep GetTilesetParameters(ITileLayer tileLayer);
    }
}
