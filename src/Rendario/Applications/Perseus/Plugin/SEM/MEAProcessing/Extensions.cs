/*
 * Fills a ProcessingOptions object in place from two sources: application-wide processing settings
 * and per-tileset parameters. The single extension method copies each option from whichever source
 * owns it, so some groups (denoising, thumbnails) mix values from both. Two values come from
 * neither source: a fixed canvas margin and the phase registration algorithm. Options not assigned
 * here keep their prior values.
 */
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing
{
    public static class Extensions
    {
        /// <summary>
        /// Fills in the information gotten from the project.
        /// </summary>
        /// <param name="applicationSettings">The application settings.</param>
        /// <param name="tilesetSettings">The tileset settings.</param>
        public static void FromProjectAndTilesetParameters(this global::Plugin.SEM.Datastructures.ProcessingOptions options,   //result output <-
                                                           IProcessingSettings applicationSettings,                   //application settings ->
                                                           IProcessingParameters tilesetSettings)                     //tileset settings ->
        {
            // Intermediate folders follow the tileset, while tolerance of missing slices follows
            // the application settings; each later line takes its source the same way, per field.
            options.KeepIntermediateFolders = tilesetSettings.KeepIntermediateFolders;
            options.TolerateMissingSlices = applicationSettings.TolerateMissingSlices;

            options.Thumbnails.On = applicationSettings.CreateThumbnails;
            options.Thumbnails.Width_px = applicationSettings.ThumbnailsWidth;
            options.Denoising.On = tilesetSettings.Denoising;
            options.Denoising.MedianRadius = applicationSettings.DenoisingMedianRadius;
            options.Denoising.MedianStrength = tilesetSettings.DenoisingMedianStrength;
            options.Denoising.GaussianBlurStDev = tilesetSettings.DenoisingGaussianBlurStDev;

            options.BackgroundCorrectionOn = applicationSettings.BackgroundCorrectionOn;

            options.ImageNormalization.On = tilesetSettings.PerformImageNormalization;
            options.ImageNormalization.Clipping = tilesetSettings.ImageNormalizationClipping;

            options.Stitching.Blending = tilesetSettings.Blending;
            // Fixed at 0.05 and not read from either settings object, so no setting can change
            // this margin.
            options.Stitching.CanvasMarginSize_relative = 0.05;
            options.Stitching.PreferLessExposedPixels = tilesetSettings.PreferLessExposedPixels;

            // A separate border size that does come from the application settings, unlike the
            // fixed relative margin above.
            options.CanvasBorderSizePercent = applicationSettings.CanvasBorderSizePercent;

            // The registration algorithm is always Phase; only on/off and the transformation type
            // come from the tileset.
            options.Registration.Algorithm = global::Plugin.SEM.Datastructures.RegistrationAlgorithms.Phase;
            options.Registration.On = tilesetSettings.Registration;
            options.Registration.Transformation = tilesetSettings.RegistrationTransformType;

            // Both conditions must hold: enabled true and suspended false gives On; enabled true
            // and suspended true gives off; enabled false gives off whatever the suspension.
            options.HybridLdm.On = applicationSettings.AmiraPrecomputeEnabled && !tilesetSettings.AmiraPrecomputeSuspended;
            options.HybridLdm.DebugHybridWriter = applicationSettings.DebugHybridWriter;
            options.Deconvolution.On = tilesetSettings.Deconvolution;
            // The iteration limits come from the application settings, while the tileset only
            // decides whether deconvolution runs.
            options.Deconvolution.MaxIterations = applicationSettings.IterationMaximum;
            options.Deconvolution.GPUIterations = applicationSettings.IterationInGpu;
            options.LiveTracker.Use = applicationSettings.LiveTrackerEnabled;
            options.LiveTracker.LiveTrackerGaussStDev = applicationSettings.LiveTrackerGaussStDev;
            options.LiveTracker.LiveTrackerMaxResultWidth = applicationSettings.LiveTrackerMaxResultWidth;
            options.LiveTracker.LiveTrackerMedianRadius = applicationSettings.LiveTrackerMedianRadius;
        }
    }
}
