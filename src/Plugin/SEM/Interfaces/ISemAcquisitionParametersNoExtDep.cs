using Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The acquisition parameters registered for one tile layer.
    /// </summary>
    public interface ISemAcquisitionParametersNoExtDep
    {
        MeaSettings MeaSettings { get; }
        IProcessingParameters ProcessingParameters { get; }
        bool IsSelectedForAcquisition { get; }
        bool IsMapsTileset { get; }
        ScanSet ScanSetForSingleTile { get; }
    }
}
