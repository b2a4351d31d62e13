// Stand-in for the processing service's task contract (BraroTec.ProcessingService.TaskDefinitions):
// the task kinds the plug-in hands to the service, with the properties it sets and reads.
using System.Collections.Generic;
using System.Linq;
using BraroTec.ProcessingService.TaskDefinitions.DataStructures;
using BraroTec.ProcessingService.TaskDefinitions.Enums;

namespace BraroTec.ProcessingService.TaskDefinitions.Enums
{
    /// <summary>
    /// High runs first; it is the default.
    /// </summary>
    public enum TaskPriority { High, Low, VeryLow }

    public enum TransformationType { NoSlip, LowSlip, Sliding }
}

namespace BraroTec.ProcessingService.TaskDefinitions.DataStructures
{
    /// <summary>
    /// A range of slices registered together; Resets is true when it does not continue the one
    /// before it.
    /// </summary>
    public class SubStack
    {
        public SubStack(int startSliceIndex, int endSliceIndex, bool resets)
        {
            StartSliceIndex = startSliceIndex;
            EndSliceIndex = endSliceIndex;
            Resets = resets;
        }

        public int StartSliceIndex { get; }
        public int EndSliceIndex { get; }
        public bool Resets { get; }
    }

    public class Stack : List<SubStack>
    {
        /// <summary>
        /// The sub-stack whose range holds the slice, else null.
        /// </summary>
        public SubStack SubStackOf(int slice)
        {
            return this.FirstOrDefault(s => s.StartSliceIndex <= slice && slice <= s.EndSliceIndex);
        }
    }
}

namespace BraroTec.ProcessingService.TaskDefinitions
{
    /// <summary>
    /// The base of every task the processing service takes.
    /// </summary>
    public abstract class TaskParameters
    {
    }

    /// <summary>
    /// A task that works on the images of one cut of a tile set.
    /// </summary>
    public abstract class VsTaskParameters : TaskParameters
    {
        public int CutIndex { get; set; }
        public int NumberOfEnergies { get; set; }
        public Stack Stack { get; set; }
        public bool IsVs1Task { get; set; }
        public string InputDir { get; set; }
        public string OutputDir { get; set; }
        public bool CompleteDataRequired { get; set; }
        public bool IsMultiEnergy => NumberOfEnergies > 1;

        /// <summary>
        /// The name of the image this task writes for a cut, energy and tile; tile -1,-1 is the
        /// stitched image.
        /// </summary>
        public string GetOutputImageFilename(int cut, int energy, int tileX, int tileY, string extension)
        {
            return $"cut{cut:D5}_e{energy}_x{tileX}_y{tileY}{extension}";
        }
    }

    public class TileStackRegistrationTaskParameters : VsTaskParameters
    {
        public int XTile { get; set; }
        public int YTile { get; set; }
        public int ReferenceEnergyIndex { get; set; }
        public TransformationType BetweenEnergiesTransformType { get; set; }
        public TransformationType BetweenCutsTransformType { get; set; }
        public bool DenoisingOn { get; set; }
        public int DenoisingMedianRadius { get; set; }
        public double DenoisingMedianStrength { get; set; }
        public double DenoisingGaussianBlurStDev { get; set; }
        public bool BackgroundCorrectionOn { get; set; }
        public bool ImageNormalizationOn { get; set; }
        public double Clipping { get; set; }
    }

    public class DeconvolutionTaskParameters : VsTaskParameters
    {
        public int XTile { get; set; }
        public int YTile { get; set; }
        public TransformationType RegistrationTypeUsedBetweenEnergies { get; set; }
        public TransformationType RegistrationTypeUsedBetweenCuts { get; set; }
        public int ReferenceEnergyIndex { get; set; }
        public int IterationMaximum { get; set; }
        public int IterationInGpu { get; set; }
        public bool DeleteNotNeededInputsAfterUse { get; set; }
    }

    public class DeconvolutionSubstituteTaskParameters : VsTaskParameters
    {
        public int NumTilesX { get; set; }
        public int NumTilesY { get; set; }
    }

    public class StitchingAndStackRegistrationTaskParameters : VsTaskParameters
    {
        public bool DeconvolutionPerformed { get; set; }
        public bool RegistrationPerformed { get; set; }
        public bool DenoisingOn { get; set; }
        public int DenoisingMedianRadius { get; set; }
        public double DenoisingMedianStrength { get; set; }
        public double DenoisingGaussianBlurStDev { get; set; }
        public bool BackgroundCorrectionOn { get; set; }
        public bool ImageNormalizationOn { get; set; }
        public double Clipping { get; set; }
        public int NumTilesX { get; set; }
        public int NumTilesY { get; set; }
        public string FileExtension { get; set; }
        public bool DeleteNotNeededInputsAfterUse { get; set; }
        public int TileWidthDefinedByUser { get; set; }
        public int TileHeightDefinedByUser { get; set; }
        public double TileSetOverlapX { get; set; }
        public double TileSetOverlapY { get; set; }
        public int CanvasMargin_px { get; set; }
        public string TileSetName { get; set; }
        public bool BlendingOn { get; set; }
        public bool PreferLessExposedPixels { get; set; }
    }

    public class HybridLdmFeedTaskParameters : VsTaskParameters
    {
        public bool DeconvolutionPerformed { get; set; }
        public bool RegistrationPerformed { get; set; }
        public int TilesetImageWidth_px { get; set; }
        public int TilesetImageHeight_px { get; set; }
        public int CanvasMargin_px { get; set; }
        public string TileSetName { get; set; }
        public bool RecordHybridWriterActionsForDebug { get; set; }
    }

    public class LiveTrackerTaskParameters : TaskParameters
    {
        public string SourceImagePath { get; set; }
        public string ResultImagePath { get; set; }
        public int MaxResultWidth { get; set; }
        public int MedianRadius { get; set; }
        public double GaussStDev { get; set; }
    }

    public class TileSetCleanUpTaskParameters : TaskParameters
    {
        public string HybridLdmFileDirectoryPath { get; set; }
        public bool RecordHybridWriterActionsForDebug { get; set; }
        public string LiveTrackingDirectoryPath { get; set; }
        public string ProcessedDirectoryPath { get; set; }
    }

    public class SliceCleanUpTaskParameters : TaskParameters
    {
        public string HybridLdmFileDirectoryPath { get; set; }
        public bool RecordHybridWriterActionsForDebug { get; set; }
        public List<string> FilePathsToDelete { get; set; }
        public int StartSliceIndex { get; set; }
        public int EndSliceIndex { get; set; }
        public string TileSetName { get; set; }
        public string ProjectName { get; set; }
    }

    public class LiveTrackerSliceCleanUpTaskParameters : TaskParameters
    {
        public string FilePathToDelete { get; set; }
        public int SliceIndex { get; set; }
        public string TileSetName { get; set; }
        public string ProjectName { get; set; }
    }
}
