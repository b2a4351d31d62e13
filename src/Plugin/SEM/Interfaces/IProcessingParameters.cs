using System.Collections.Concurrent;
using Plugin.SEM.Datastructures.Enums;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The processing settings of one tileset, with the state of its planes keyed by plane index.
    /// </summary>
    public interface IProcessingParameters
    {
        bool KeepIntermediateFolders { get; }
        bool Denoising { get; }
        double DenoisingMedianStrength { get; }
        double DenoisingGaussianBlurStDev { get; }
        bool PerformImageNormalization { get; }
        double ImageNormalizationClipping { get; }
        bool Blending { get; }
        bool PreferLessExposedPixels { get; }
        bool Registration { get; }
        RegistrationTransformations RegistrationTransformType { get; }
        bool Deconvolution { get; }
        bool AmiraPrecomputeSuspended { get; }
        bool ProcessAfterAcquisition { get; }
        ConcurrentDictionary<int, ISemPlaneInfo> PlaneInfos { get; }
    }
}
