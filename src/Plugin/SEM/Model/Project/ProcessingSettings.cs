/*
 * Application-wide settings kept as a chain: SemSettingsService owns one SemSettings, which owns
 * one ProcessingSettings of plain settable values. Each object is created with its owner and
 * exposed get-only, so it is never replaced and any reference to it sees later changes.
 */
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The application-wide processing settings.
    /// </summary>
    public class ProcessingSettings : IProcessingSettings
    {
        /// <summary>
        /// Each value starts at its type's default, false or 0, until it is set. Nothing here
        /// checks the ranges of the values.
        /// </summary>
        public bool TolerateMissingSlices { get; set; }
        public bool CreateThumbnails { get; set; }
        public int ThumbnailsWidth { get; set; }
        public int DenoisingMedianRadius { get; set; }
        public bool BackgroundCorrectionOn { get; set; }
        public double CanvasBorderSizePercent { get; set; }
        public bool AmiraPrecomputeEnabled { get; set; }
        public bool DebugHybridWriter { get; set; }
        public int IterationMaximum { get; set; }
        public int IterationInGpu { get; set; }
        public bool LiveTrackerEnabled { get; set; }
        public double LiveTrackerGaussStDev { get; set; }
        public int LiveTrackerMaxResultWidth { get; set; }
        public int LiveTrackerMedianRadius { get; set; }
    }

    /// <summary>
    /// The application settings, of which the planner reads the processing part.
    /// </summary>
    public class SemSettings
    {
        public ProcessingSettings Processing { get; } = new ProcessingSettings();
    }

    /// <summary>
    /// Holds the application settings.
    /// </summary>
    public class SemSettingsService
    {
        public SemSettings Settings { get; } = new SemSettings();
    }
}
