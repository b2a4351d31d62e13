/*
 * Settable acquisition parameters for one tile layer, registered by the host in the project helper
 * per layer. The three object members start as new instances, so they are non-null unless assigned
 * null.
 */
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The acquisition parameters of one tile layer.
    /// </summary>
    public class SemAcquisitionParameters : ISemAcquisitionParametersNoExtDep
    {
        public MeaSettings MeaSettings { get; set; } = new MeaSettings();
        public IProcessingParameters ProcessingParameters { get; set; } = new ProcessingParameters();
        public bool IsSelectedForAcquisition { get; set; }
        public bool IsMapsTileset { get; set; }
        public ScanSet ScanSetForSingleTile { get; set; } = new ScanSet();
    }
}
