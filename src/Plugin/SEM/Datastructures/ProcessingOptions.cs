/*
 * Groups the image-processing options of one tileset job: a few top-level flags plus one nested
 * options object per processing stage. The nested objects are get-only and created together with
 * the parent. Code therefore fills them in place and never finds one null. Every member is a plain
 * property, so nothing here checks ranges or derives values; whoever fills the object must supply
 * consistent settings.
 */
using Plugin.SEM.Datastructures.Enums;

namespace Plugin.SEM.Datastructures
{
    /// <summary>
    /// The image-processing options of one tileset job, filled from the application and tileset
    /// settings.
    /// </summary>
    public class ProcessingOptions
    {
        public bool KeepIntermediateFolders { get; set; }
        public bool TolerateMissingSlices { get; set; }
        public bool BackgroundCorrectionOn { get; set; }
        /// <summary>
        /// The canvas border as a fraction of the larger tile side.
        /// </summary>
        public double CanvasBorderSizePercent { get; set; }
        /// <summary>
        /// DataStorageSettings uses this version's name as a folder level under each tileset, so it
        /// decides where a tileset's stage folders lie. A new object starts at Vs1, the enum's
        /// first value.
        /// </summary>
        public VsVersion VsVersion { get; set; }

        /// <summary>
        /// These nested objects cannot be replaced, only changed through their setters, so a
        /// reference taken to one stays valid.
        /// </summary>
        public ThumbnailsOptions Thumbnails { get; } = new ThumbnailsOptions();
        public DenoisingOptions Denoising { get; } = new DenoisingOptions();
        public ImageNormalizationOptions ImageNormalization { get; } = new ImageNormalizationOptions();
        public StitchingOptions Stitching { get; } = new StitchingOptions();
        public RegistrationOptions Registration { get; } = new RegistrationOptions();
        public HybridLdmOptions HybridLdm { get; } = new HybridLdmOptions();
        public DeconvolutionOptions Deconvolution { get; } = new DeconvolutionOptions();
        public LiveTrackerOptions LiveTracker { get; } = new LiveTrackerOptions();
    }

    public class ThumbnailsOptions
    {
        public bool On { get; set; }
        public int Width_px { get; set; }
    }

    public class DenoisingOptions
    {
        public bool On { get; set; }
        public int MedianRadius { get; set; }
        public double MedianStrength { get; set; }
        public double GaussianBlurStDev { get; set; }
    }

    public class ImageNormalizationOptions
    {
        public bool On { get; set; }
        public double Clipping { get; set; }
    }

    public class StitchingOptions
    {
        public bool Blending { get; set; }
        public double CanvasMarginSize_relative { get; set; }
        public bool PreferLessExposedPixels { get; set; }
    }

    public class RegistrationOptions
    {
        /// <summary>
        /// Phase is the only algorithm and the enum's zero value, so a new RegistrationOptions
        /// already uses it.
        /// </summary>
        public RegistrationAlgorithms Algorithm { get; set; }
        public bool On { get; set; }
        /// <summary>
        /// This defaults to Slider, the first RegistrationTransformations value.
        /// </summary>
        public RegistrationTransformations Transformation { get; set; }
    }

    public class HybridLdmOptions
    {
        public bool On { get; set; }
        public bool DebugHybridWriter { get; set; }
    }

    public class DeconvolutionOptions
    {
        public bool On { get; set; }
        public int MaxIterations { get; set; }
        public int GPUIterations { get; set; }
    }

    public class LiveTrackerOptions
    {
        public bool Use { get; set; }
        public double LiveTrackerGaussStDev { get; set; }
        public int LiveTrackerMaxResultWidth { get; set; }
        public int LiveTrackerMedianRadius { get; set; }
    }

    public enum RegistrationAlgorithms { Phase }
}
