/*
 * A read-only view of the application-wide processing settings that apply to every tileset alike.
 * It exposes only getters, so readers of this interface cannot change the values through it.
 */
namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The application-wide processing settings, the same for every tileset.
    /// </summary>
    public interface IProcessingSettings
    {
        bool TolerateMissingSlices { get; }
        bool CreateThumbnails { get; }
        int ThumbnailsWidth { get; }
        int DenoisingMedianRadius { get; }
        bool BackgroundCorrectionOn { get; }
        double CanvasBorderSizePercent { get; }
        bool AmiraPrecomputeEnabled { get; }
        bool DebugHybridWriter { get; }
        int IterationMaximum { get; }
        int IterationInGpu { get; }
        bool LiveTrackerEnabled { get; }
        double LiveTrackerGaussStDev { get; }
        int LiveTrackerMaxResultWidth { get; }
        int LiveTrackerMedianRadius { get; }
    }
}
