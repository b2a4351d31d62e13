/*
 * Checks that ProcessingOptions.FromProjectAndTilesetParameters takes each option from either the
 * application-wide ProcessingSettings or the tileset's ProcessingParameters. Every flag is set
 * true and every number differs, so a value read from the wrong field shows up as a mismatch.
 */
using Plugin.SEM.Datastructures;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing;
using Xunit;

namespace Plugin.SEM.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void EachOptionComesFromItsSource()
        {
            var application = new ProcessingSettings
            {
                TolerateMissingSlices = true, CreateThumbnails = true, ThumbnailsWidth = 11, DenoisingMedianRadius = 12,
                BackgroundCorrectionOn = true, CanvasBorderSizePercent = 0.13, AmiraPrecomputeEnabled = true, DebugHybridWriter = true,
                IterationMaximum = 14, IterationInGpu = 15, LiveTrackerEnabled = true, LiveTrackerGaussStDev = 1.6,
                LiveTrackerMaxResultWidth = 17, LiveTrackerMedianRadius = 18
            };
            var tileset = new ProcessingParameters
            {
                KeepIntermediateFolders = true, Denoising = true, DenoisingMedianStrength = 2.1, DenoisingGaussianBlurStDev = 2.2,
                PerformImageNormalization = true, ImageNormalizationClipping = 2.3, Blending = true, PreferLessExposedPixels = true,
                Registration = true, RegistrationTransformType = RegistrationTransformations.RegularSlip, Deconvolution = true
            };
            var o = new ProcessingOptions();

            o.FromProjectAndTilesetParameters(application, tileset);

            // HybridLdm.On is expected true here with AmiraPrecomputeSuspended left unset, in line
            // with the theory below.
            Assert.True(o.KeepIntermediateFolders && o.TolerateMissingSlices && o.Thumbnails.On && o.Denoising.On
                        && o.BackgroundCorrectionOn && o.ImageNormalization.On && o.Stitching.Blending && o.Stitching.PreferLessExposedPixels
                        && o.Registration.On && o.HybridLdm.On && o.HybridLdm.DebugHybridWriter && o.Deconvolution.On && o.LiveTracker.Use);
            // The expected values pair up with the read-outs in order. 0.05 is set in neither
            // source, so the relative canvas margin does not take the 0.13 of
            // CanvasBorderSizePercent, which shows up unchanged in CanvasBorderSizePercent itself.
            Assert.Equal(new double[] { 11, 12, 2.1, 2.2, 0.13, 2.3, 0.05, 14, 15, 1.6, 17, 18 },
                new[] { o.Thumbnails.Width_px, o.Denoising.MedianRadius, o.Denoising.MedianStrength, o.Denoising.GaussianBlurStDev,
                        o.CanvasBorderSizePercent, o.ImageNormalization.Clipping, o.Stitching.CanvasMarginSize_relative,
                        o.Deconvolution.MaxIterations, o.Deconvolution.GPUIterations, o.LiveTracker.LiveTrackerGaussStDev,
                        o.LiveTracker.LiveTrackerMaxResultWidth, o.LiveTracker.LiveTrackerMedianRadius });
            // Neither source names an algorithm, yet Phase is expected. The transformation comes
            // straight from the tileset.
            Assert.Equal(RegistrationAlgorithms.Phase, o.Registration.Algorithm);
            Assert.Equal(RegistrationTransformations.RegularSlip, o.Registration.Transformation);
        }

        /// <summary>
        /// HybridLdm needs AmiraPrecomputeEnabled in the application settings and
        /// AmiraPrecomputeSuspended off in the tileset. Failing either leaves it off.
        /// </summary>
        [Theory]
        [InlineData(true, false, true)]
        [InlineData(true, true, false)]
        [InlineData(false, false, false)]
        public void HybridLdmOnlyWhenEnabledAndNotSuspended(bool enabled, bool suspended, bool on)
        {
            var o = new ProcessingOptions();
            o.FromProjectAndTilesetParameters(new ProcessingSettings { AmiraPrecomputeEnabled = enabled },
                                              new ProcessingParameters { AmiraPrecomputeSuspended = suspended });
            Assert.Equal(on, o.HybridLdm.On);
        }
    }
}
