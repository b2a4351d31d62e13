/*
 * Holds one tileset's processing settings as settable properties. Through IProcessingParameters,
 * readers see them read-only. The state of each acquired plane is kept alongside, keyed by plane
 * index.
 */
using System.Collections.Concurrent;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The processing settings of one tileset and the state of its planes.
    /// </summary>
    public class ProcessingParameters : IProcessingParameters
    {
        public bool KeepIntermediateFolders { get; set; }
        public bool Denoising { get; set; }
        public double DenoisingMedianStrength { get; set; }
        public double DenoisingGaussianBlurStDev { get; set; }
        public bool PerformImageNormalization { get; set; }
        public double ImageNormalizationClipping { get; set; }
        public bool Blending { get; set; }
        public bool PreferLessExposedPixels { get; set; }
        public bool Registration { get; set; }
        public RegistrationTransformations RegistrationTransformType { get; set; }
        public bool Deconvolution { get; set; }
        public bool AmiraPrecomputeSuspended { get; set; }
        public bool ProcessAfterAcquisition { get; set; }
        /// <summary>
        /// This is get-only, so the dictionary is never replaced and concurrent writers add to one
        /// shared map. Keys are cut * used energies + energy; for example, with 3 energies, cut 2,
        /// energy 1 is key 7.
        /// </summary>
        public ConcurrentDictionary<int, ISemPlaneInfo> PlaneInfos { get; } = new ConcurrentDictionary<int, ISemPlaneInfo>();
    }
}
