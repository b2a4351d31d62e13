/*
 * Turns one acquired tile image, described by a ProcessingParametersHolder, into
 * processing-service task parameter objects. RawImageAcquired uses the image's cut, energy and
 * tile position to decide which tasks to emit: registration, full or substitute deconvolution,
 * stitching and hybrid file feed. It hands each one to a Create method. Those methods take input
 * and output folders from DataStorage subfolders, so one stage's output folder is the next stage's
 * input, and the VS task builders finish with SetCommonProperties. Separate methods build live
 * tracker and cleanup tasks; the live tracker pair share the output path of the reference-energy
 * image at tile (0, 0).
 */
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Datastructures = BraroTec.ProcessingService.TaskDefinitions.DataStructures;
using TaskParameters = BraroTec.ProcessingService.TaskDefinitions.TaskParameters;
using BraroTec.ProcessingService.TaskDefinitions;
using BraroTec.ProcessingService.TaskDefinitions.Enums;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures;

namespace Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing
{
    /// <summary>
    /// Position and size of one acquired tile image: cut, energy and channel indices, tile X/Y and
    /// pixel size. Only Depth can change after construction.
    /// </summary>
    public class TileImageInfo
    {
        public int CutIndex { get; }
        public int EnergyIndex { get; }
        public int Y { get; }
        public int X { get; }
        public int Channel { get; }
        public int Width_px { get; }
        public int Height_px { get; }
        public double Depth { get; set; }

        /// <summary>
        /// Takes Y before X and cut before energy, unlike the property order; swapped int arguments
        /// still compile, so call sites must follow this order.
        /// </summary>
        public TileImageInfo(int iY, int iX, int iCut, int iE, int iChannel, int imageWidth, int imageHeight, double depth = 0)
        {
            CutIndex = iCut;
            X = iX;
            Y = iY;
            EnergyIndex = iE;
            Channel = iChannel;
            Width_px = imageWidth;
            Height_px = imageHeight;
            Depth = depth;
        }
    }

    public static class ProcessingTaskCreator
    {
        /// <summary>
        /// Live tracker work is limited to the tile at (0, 0). CreateLiveTrackerTask and
        /// CreateLiveTrackerSliceCleanUpTask both use these, so they address the same image file.
        /// </summary>
        private const int LiveTrackerTileXIndex = 0;
        private const int LiveTrackerTileYIndex = 0;

        // DON'T change this value. It is valid only because VS Live Tracker is not used when processing multiple energies.
        private const TransformationType BetweenEnergiesRegistrationType = TransformationType.NoSlip;
        private const TransformationType BetweenCutsMultiTileTransformationType = TransformationType.LowSlip;

        #region methods GetTileImageWidth_px  and  GetTileImageHeight_px  and  GetTilesetImageWidth_px  and  GetTilesetImageHeight_px   and   GetCanvasMargin_px

        /// <summary>
        /// Pixel width of one tile as processed. When a reduced area is set, its Width scales the
        /// full width and the cast truncates, e.g. 2048 × 0.5 = 1024 and 2048 × 0.3 = 614.
        /// </summary>
        private static int GetTileImageWidth_px(ProcessingParametersHolder p)
        {
            if (p.TilesetParameters.ScanSetForSingleTile.ReducedArea != null)
                return (int) (p.TileImage.Width_px*p.TilesetParameters.ScanSetForSingleTile.ReducedArea.Value.Width);
            return p.TileImage.Width_px;
        }

        /// <summary>
        /// Same rule as the width, using ReducedArea.Height.
        /// </summary>
        private static int GetTileImageHeight_px(ProcessingParametersHolder p)
        {
            if (p.TilesetParameters.ScanSetForSingleTile.ReducedArea != null)
                return (int) (p.TileImage.Height_px*p.TilesetParameters.ScanSetForSingleTile.ReducedArea.Value.Height);
            return p.TileImage.Height_px;
        }

        /// <summary>
        /// Pixel width of the whole tileset canvas. With a reduced area the tileset counts as that
        /// single reduced tile, whatever Nx is. Otherwise neighbouring tiles share OverlapX of a
        /// tile width, e.g. 1000 px tiles, Nx = 3 and OverlapX = 0.1 give 1000 × (3 − 0.2) = 2800;
        /// Nx = 1 gives exactly one tile width.
        /// </summary>
        private static int GetTilesetImageWidth_px(ProcessingParametersHolder p)
        {
            if (p.TilesetParameters.ScanSetForSingleTile.ReducedArea != null)
                return
                    (int)
                        (p.TileImage.Width_px*
                         p.TilesetParameters.ScanSetForSingleTile.ReducedArea.Value.Width);
            return
                (int)
                    (p.TileImage.Width_px*(p.TilesetParameters.Nx - p.TilesetParameters.OverlapX*(p.TilesetParameters.Nx - 1)));
        }

        /// <summary>
        /// Height counterpart of GetTilesetImageWidth_px, using Ny and OverlapY.
        /// </summary>
        private static int GetTilesetImageHeight_px(ProcessingParametersHolder p)
        {
            if (p.TilesetParameters.ScanSetForSingleTile.ReducedArea != null)
                return
                    (int)
                        (p.TileImage.Height_px*
                         p.TilesetParameters.ScanSetForSingleTile.ReducedArea.Value.Height);

            return
                (int)
                    (p.TileImage.Height_px*(p.TilesetParameters.Ny - p.TilesetParameters.OverlapY*(p.TilesetParameters.Ny - 1)));
        }

        /// <summary>
        /// The option is multiplied directly with the larger side of one processed tile, e.g. 0.05
        /// with a 2048 × 1536 tile gives 102 px (102.4 truncated).
        /// </summary>
        private static int GetCanvasMargin_px(ProcessingParametersHolder p)
        {
            int width = GetTileImageWidth_px(p);
            int height = GetTileImageHeight_px(p);
            int size = Math.Max(width, height);
            return (int)(p.TilesetProcessingOptions.CanvasBorderSizePercent * size);
        }

        /// <summary>
        /// The live tracker follows RefEnergyIndex. Task creation and cleanup both go through this
        /// method, so they land on the same slice.
        /// </summary>
        private static int GetLiveTrackerEnergyIndex(EnergyStackInfo tileEnergyInfo)
        {
            return tileEnergyInfo.RefEnergyIndex; }

        #endregion

        #region methods RawImageAcquired, ...

        /// <summary>
        /// When we have one raw image:
        ///  - we add some tasks based on its position in cut, energy and tileset.
        ///  When this image is the last sectiongrid/ptv image in tileset, we finish the processing
        ///  - this method should be used when we don't process complete tile, for example when doing the live tracking.
        /// </summary>
        /// <param name="processingParameters"></param>
        /// <returns></returns>
        internal static List<TaskParameters> RawImageAcquired(ProcessingParametersHolder processingParameters)
        {
            // Null entries, such as a skipped hybrid feed, are filtered out before returning.
            var tasks = new List<TaskParameters>();

            int iCut = processingParameters.TileImage.CutIndex;
            int iX = processingParameters.TileImage.X, iY = processingParameters.TileImage.Y, iE = processingParameters.TileImage.EnergyIndex;
            int numEnergies = processingParameters.TileEnergyInfo.Ne;
            // Slices are numbered cut-major with numEnergies slices per cut, placed by the
            // energy's ordered position, e.g. numEnergies = 3, cut 2, position 1 gives slice 7.
            int iSlice = iCut * numEnergies + processingParameters.TileEnergyInfo.OrderedEnergyPositions[iE];
            var tilesetParameters = processingParameters.TilesetParameters;
            bool eMulti = numEnergies > 1;
            // True when iE equals the final value in OrderedEnergyPositions; Last() throws on an
            // empty list.
            bool lastE = iE == processingParameters.TileEnergyInfo.OrderedEnergyPositions.Last();
            // True only for the tile at X = Nx − 1, Y = Ny − 1.
            bool lastXY = iX == tilesetParameters.Nx - 1 && iY == tilesetParameters.Ny - 1;

            // These give iStack = 3·numEnergies and iStep = numEnergies. So i is zero on the last
            // slice of the third cut after the substack start and rises by numEnergies per further
            // cut. E.g. numEnergies = 2 and StartSliceIndex = 0 give i = 0 at slice 5 and i = 2 at
            // slice 7, and both are deconvolution triggers, while slice 6 gives i = 1 and is not.
            const int nCuts = 3;
            int cutLength = numEnergies;
            int iStack = cutLength * nCuts;
            int iStep = iStack - 2 * cutLength;
            // Without a substack the trigger position cannot be computed, so an empty list is
            // returned after a warning.
            var subStack = processingParameters.Stack.SubStackOf(iSlice);
            if (subStack == null)
            {
                Log.Warning(typeof(ProcessingTaskCreator), $"Cannot create substack for slice {iSlice}. No tasks will be created.");
                return tasks;
            }
            int i = iSlice - (subStack.StartSliceIndex + iStack) + 1;
            // The i >= 0 test is needed because C# remainders keep the sign, e.g. −2 % 2 == 0,
            // which would otherwise trigger before three cuts of slices exist past the substack
            // start.
            bool task_stitching_multiMulti = i % iStep == 0 && i >= 0;

            // The flag is cleared on the shared options object itself, so the stitching task below
            // and any later user of these options see deconvolution as off.
            if (!eMulti)
                processingParameters.TilesetProcessingOptions.Deconvolution.On = false;

            // Registration for a tile is added on its last-energy image; deconvolution is
            // considered only inside registration and only with more than one energy.
            if (processingParameters.TilesetProcessingOptions.Registration.On)
            {
                if (lastE)
                    tasks.Add(CreateRegistrationTask(processingParameters));
                if (eMulti && processingParameters.TilesetProcessingOptions.Deconvolution.On)
                {
                    // A trigger slice wins. The substitute is added only on the tileset's final
                    // image when that slice is not a trigger.
                    if (task_stitching_multiMulti)
                        tasks.Add(CreateDeconvolutionTask(processingParameters));
                    else if (lastE && lastXY) 
                        tasks.Add(CreateDeconvolutionSubstituteTask(processingParameters));
                }
            }

            // Stitching and the optional feed come after any registration and deconvolution tasks
            // in the returned list.
            if (lastE && lastXY)
            {
                tasks.Add(CreateStitchingTask(processingParameters));
                tasks.Add(TryCreateHybridFileFeedTask(processingParameters));
            }
            
            return tasks.Where(t => t != null).ToList();
        }

        /// <summary>
        /// Uses the directories supplied by the caller plus the hybrid writer debug flag; nothing
        /// here is derived from the tileset.
        /// </summary>
        public static TaskParameters CreateTilesetCleanUpTask(ProcessingParametersHolder p, string hybridLdmFileDirectoryPath, string liveTrackingDirectoryPath, string processedDirectoryPath)
        {
            return new TileSetCleanUpTaskParameters()
            {
                HybridLdmFileDirectoryPath = hybridLdmFileDirectoryPath,
                RecordHybridWriterActionsForDebug = p.TilesetProcessingOptions.HybridLdm.DebugHybridWriter,
                LiveTrackingDirectoryPath = liveTrackingDirectoryPath,
                ProcessedDirectoryPath = processedDirectoryPath
            };
        }

        /// <summary>
        /// Lists the intermediate files of one cut for deletion. For each energy it adds the
        /// registration and deconvolution outputs of every tile plus one stitched image (tile
        /// indices −1), Ne × (2·Nx·Ny + 1) paths in all. E.g. Ne = 2 and Nx = Ny = 2 give 18. Paths
        /// are listed whether or not those steps ran.
        /// </summary>
        internal static TaskParameters CreateSliceCleanUpTask(ProcessingParametersHolder p, int cutIndex, string projectName)
        {
            var tileSetName = p.TilesetParameters.Name;
            var nE = p.TileEnergyInfo.Ne;
            var iEend = nE - 1;
            // The cut covers slices cut·Ne to cut·Ne + Ne − 1, e.g. Ne = 3 and cut 4 give 12 to
            // 14.
            int firstSliceIndex = cutIndex * nE;
            int lastSliceIndex = cutIndex * nE + iEend;

            List<string> filePathsToDelete = new List<string>();
            for (int iE = 0; iE < nE; iE++)
            {
                for (int iTileY = 0; iTileY < p.TilesetParameters.Ny; iTileY++)
                {
                    for (int iTileX = 0; iTileX < p.TilesetParameters.Nx; iTileX++)
                    {
                        // File names follow each task type's own GetOutputImageFilename, so they
                        // match that type's naming.
                        string registration = Path.Combine(p.DataStorage.GetTilesetSubDirPath(tileSetName, TilesetSubDirs.Registration, p.TilesetProcessingOptions.VsVersion),
                            new TileStackRegistrationTaskParameters().GetOutputImageFilename(cutIndex, iE, iTileX, iTileY, ".tif"));
                        filePathsToDelete.Add(registration);

                        string deconvolution = Path.Combine(p.DataStorage.GetTilesetSubDirPath(tileSetName, TilesetSubDirs.Deconvolution, p.TilesetProcessingOptions.VsVersion),
                            new DeconvolutionTaskParameters().GetOutputImageFilename(cutIndex, iE, iTileX, iTileY, ".tif"));
                        filePathsToDelete.Add(deconvolution);
                    }
                }

                string stitching = Path.Combine(p.DataStorage.GetTilesetSubDirPath(tileSetName, TilesetSubDirs.Stitching, p.TilesetProcessingOptions.VsVersion),
                    new StitchingAndStackRegistrationTaskParameters().GetOutputImageFilename(cutIndex, iE, -1, -1, ".tif"));
                filePathsToDelete.Add(stitching);
            }

            return new SliceCleanUpTaskParameters()
            {
                HybridLdmFileDirectoryPath = p.DataStorage.GetTilesetSubDirPath(tileSetName, TilesetSubDirs.Stitching, p.TilesetProcessingOptions.VsVersion),
                RecordHybridWriterActionsForDebug = p.TilesetProcessingOptions.HybridLdm.DebugHybridWriter,
                FilePathsToDelete = filePathsToDelete,
                StartSliceIndex = firstSliceIndex,
                EndSliceIndex = lastSliceIndex,
                TileSetName = tileSetName,
                ProjectName = projectName,
            };
        }

        /// <summary>
        /// Removes only one live tracker output: the RefEnergyIndex image of tile (0, 0) in the
        /// current channel, at slice cut·Ne + RefEnergyIndex. This is the same path
        /// CreateLiveTrackerTask sets as ResultImagePath.
        /// </summary>
        internal static TaskParameters CreateLiveTrackerSliceCleanUpTask(ProcessingParametersHolder p, int cutIndex, string projectName)
        {
            var tileSetName = p.TilesetParameters.Name;
            int nE = p.TileEnergyInfo.Ne;
            int liveTrackerEnergyIndex = GetLiveTrackerEnergyIndex(p.TileEnergyInfo);
            int sliceIndex = cutIndex * nE + liveTrackerEnergyIndex;
            string filePathToDelete = GetLiveTrackerOutputImagePath(p.DataStorage, tileSetName, cutIndex, liveTrackerEnergyIndex, nE, p.TileImage.Channel,
                LiveTrackerTileXIndex,
                LiveTrackerTileYIndex, p.TilesetProcessingOptions.VsVersion);

            return new LiveTrackerSliceCleanUpTaskParameters()
            {
                FilePathToDelete = filePathToDelete,
                SliceIndex = sliceIndex,
                TileSetName = tileSetName,
                ProjectName = projectName
            };
        }

        /// <summary>
        /// Reads the Correct folder and writes the Registration folder for one tile. The
        /// between-cuts transform is set only when DetermineBetweenCutsTransformationType returns a
        /// value; otherwise the task's own default stays.
        /// </summary>
        internal static TaskParameters CreateRegistrationTask(ProcessingParametersHolder p)
        {
            Log.Info(typeof(ProcessingTaskCreator),
                 "Creating Registration task for " + p.TilesetParameters.Name);

            var t = new TileStackRegistrationTaskParameters
            {
                InputDir = p.DataStorage.GetTilesetSubDirPath(p.TilesetParameters.Name, TilesetSubDirs.Correct, p.TilesetProcessingOptions.VsVersion),
                OutputDir = p.DataStorage.GetTilesetSubDirPath(p.TilesetParameters.Name, TilesetSubDirs.Registration, p.TilesetProcessingOptions.VsVersion),
                XTile = p.TileImage.X,
                YTile = p.TileImage.Y,
                ReferenceEnergyIndex = p.TileEnergyInfo.RefEnergyIndex,

                BetweenEnergiesTransformType = BetweenEnergiesRegistrationType,
                DenoisingOn = p.TilesetProcessingOptions.Denoising.On,
                DenoisingMedianRadius = p.TilesetProcessingOptions.Denoising.MedianRadius,
                DenoisingMedianStrength = p.TilesetProcessingOptions.Denoising.MedianStrength,
                DenoisingGaussianBlurStDev = p.TilesetProcessingOptions.Denoising.GaussianBlurStDev,
                BackgroundCorrectionOn = p.TilesetProcessingOptions.BackgroundCorrectionOn,
                ImageNormalizationOn = p.TilesetProcessingOptions.ImageNormalization.On,
                Clipping = p.TilesetProcessingOptions.ImageNormalization.Clipping, 
                
                // When complete data required (TolerateMissingSlices = false) the registration stops immediately after detecting incomcomplete data.
                // When complete data not required (TolerateMissingSlices = true) the registration waits for complete data for a pre-defined (very long) amount of time.
                CompleteDataRequired = !p.TilesetProcessingOptions.TolerateMissingSlices
            };

            var betweenCutsTransformType = DetermineBetweenCutsTransformationType(p);
            if (betweenCutsTransformType.HasValue)
                t.BetweenCutsTransformType = betweenCutsTransformType.Value;

            SetCommonProperties(p, t);

            return t;
        }

        /// <summary>
        /// Reads registration output for one tile. It records the transform choices registration
        /// used, taken from the same constant and helper, so both tasks agree. Inputs are marked
        /// for deletion unless intermediate folders are kept.
        /// </summary>
        internal static TaskParameters CreateDeconvolutionTask(ProcessingParametersHolder p)
        {
            Log.Info(typeof(ProcessingTaskCreator),
                 "Creating Deconvolution task for " + p.TilesetParameters.Name);

            var t = new DeconvolutionTaskParameters
            {
                InputDir = p.DataStorage.GetTilesetSubDirPath(p.TilesetParameters.Name, TilesetSubDirs.Registration, p.TilesetProcessingOptions.VsVersion),
                OutputDir = p.DataStorage.GetTilesetSubDirPath(p.TilesetParameters.Name, TilesetSubDirs.Deconvolution, p.TilesetProcessingOptions.VsVersion),
                XTile = p.TileImage.X,
                YTile = p.TileImage.Y,
                RegistrationTypeUsedBetweenEnergies = BetweenEnergiesRegistrationType,
                ReferenceEnergyIndex = p.TileEnergyInfo.RefEnergyIndex,
                IterationMaximum = p.TilesetProcessingOptions.Deconvolution.MaxIterations,
                IterationInGpu = p.TilesetProcessingOptions.Deconvolution.GPUIterations,
                DeleteNotNeededInputsAfterUse = !p.TilesetProcessingOptions.KeepIntermediateFolders,
                
                // When complete data required (TolerateMissingSlices = false) the registration stops immediately after detecting incomcomplete data.
                // When complete data not required (TolerateMissingSlices = true) the registration waits for complete data for a pre-defined (very long) amount of time.
                CompleteDataRequired = !p.TilesetProcessingOptions.TolerateMissingSlices
            };

            var betweenCutsTransformType = DetermineBetweenCutsTransformationType(p);
            if (betweenCutsTransformType.HasValue)
                t.RegistrationTypeUsedBetweenCuts = betweenCutsTransformType.Value;

            SetCommonProperties(p, t);

            return t;
        }

        /// <summary>
        /// Works on the whole tile grid (NumTilesX/Y) instead of one tile, with the same folders as
        /// CreateDeconvolutionTask.
        /// </summary>
        internal static TaskParameters CreateDeconvolutionSubstituteTask(ProcessingParametersHolder processingParameters)
        {
            Log.Info(typeof(ProcessingTaskCreator),
                 "Creating Deconvolution task for " + processingParameters.TilesetParameters.Name);

            var t = new DeconvolutionSubstituteTaskParameters
            {
                InputDir = processingParameters.DataStorage.GetTilesetSubDirPath(processingParameters.TilesetParameters.Name, TilesetSubDirs.Registration, processingParameters.TilesetProcessingOptions.VsVersion),
                OutputDir = processingParameters.DataStorage.GetTilesetSubDirPath(processingParameters.TilesetParameters.Name, TilesetSubDirs.Deconvolution, processingParameters.TilesetProcessingOptions.VsVersion),
                NumTilesX = processingParameters.TilesetParameters.Nx,
                NumTilesY = processingParameters.TilesetParameters.Ny,

                // When complete data required (TolerateMissingSlices = false) the registration stops immediately after detecting incomcomplete data.
                // When complete data not required (TolerateMissingSlices = true) the registration waits for complete data for a pre-defined (very long) amount of time.
                CompleteDataRequired = !processingParameters.TilesetProcessingOptions.TolerateMissingSlices
            };

            SetCommonProperties(processingParameters, t);

            return t;
        }

        /// <summary>
        /// Inputs are marked for deletion only when registration or deconvolution produced them and
        /// intermediate folders are not kept, so Correct images read directly are never marked.
        /// </summary>
        internal static TaskParameters CreateStitchingTask(ProcessingParametersHolder p)
        {
            Log.Info(typeof(ProcessingTaskCreator),
                 "Creating Stitching task for " + p.TilesetParameters.Name);

            var t = new StitchingAndStackRegistrationTaskParameters
            {
                DeconvolutionPerformed = p.TilesetProcessingOptions.Deconvolution.On,
                RegistrationPerformed = p.TilesetProcessingOptions.Registration.On,
                DenoisingOn = p.TilesetProcessingOptions.Denoising.On,
                DenoisingMedianRadius = p.TilesetProcessingOptions.Denoising.MedianRadius,
                DenoisingMedianStrength = p.TilesetProcessingOptions.Denoising.MedianStrength,
                DenoisingGaussianBlurStDev = p.TilesetProcessingOptions.Denoising.GaussianBlurStDev,
                BackgroundCorrectionOn = p.TilesetProcessingOptions.BackgroundCorrectionOn,
                ImageNormalizationOn = p.TilesetProcessingOptions.ImageNormalization.On,
                Clipping = p.TilesetProcessingOptions.ImageNormalization.Clipping,
                NumTilesX = p.TilesetParameters.Nx,
                NumTilesY = p.TilesetParameters.Ny,
                FileExtension = ".tif",
                DeleteNotNeededInputsAfterUse = !p.TilesetProcessingOptions.KeepIntermediateFolders && (p.TilesetProcessingOptions.Deconvolution.On || p.TilesetProcessingOptions.Registration.On),
                
                // When complete data required (TolerateMissingSlices = false) the registration stops immediately after detecting incomcomplete data.
                // When complete data not required (TolerateMissingSlices = true) the registration waits for complete data for a pre-defined (very long) amount of time.
                CompleteDataRequired = !p.TilesetProcessingOptions.TolerateMissingSlices,

                InputDir = p.DataStorage.GetTilesetSubDirPath(p.TilesetParameters.Name, TilesetSubDirs.Correct, p.TilesetProcessingOptions.VsVersion),
                OutputDir = p.DataStorage.GetTilesetSubDirPath(p.TilesetParameters.Name, TilesetSubDirs.Stitching, p.TilesetProcessingOptions.VsVersion),
                TileWidthDefinedByUser = GetTileImageWidth_px(p),
                TileHeightDefinedByUser = GetTileImageHeight_px(p),
                TileSetOverlapX = p.TilesetParameters.OverlapX,
                TileSetOverlapY = p.TilesetParameters.OverlapY,
                CanvasMargin_px = GetCanvasMargin_px(p),
                TileSetName = p.TilesetParameters.Name,
                BlendingOn = p.TilesetProcessingOptions.Stitching.Blending,
    
                PreferLessExposedPixels = p.TilesetProcessingOptions.Stitching.PreferLessExposedPixels
            };


            SetCommonProperties(p, t);

            // Input folder precedence: Correct by default, replaced by Registration when
            // registration ran, then by Deconvolution when deconvolution ran and IsMultiEnergy
            // holds. E.g. both on with one energy reads Registration. These checks run after
            // SetCommonProperties has set NumberOfEnergies and the stack.
            if (t.RegistrationPerformed)
                t.InputDir = p.DataStorage.GetTilesetSubDirPath(p.TilesetParameters.Name, TilesetSubDirs.Registration, p.TilesetProcessingOptions.VsVersion);
                        
            if (t.DeconvolutionPerformed && t.IsMultiEnergy)
                t.InputDir = p.DataStorage.GetTilesetSubDirPath(p.TilesetParameters.Name, TilesetSubDirs.Deconvolution, p.TilesetProcessingOptions.VsVersion);

            return t;
        }

        /// <summary>
        /// Returns null when precompute is disabled or suspended, and RawImageAcquired drops it.
        /// Otherwise it builds a feed into the Stitching folder with no input folder, sized to the
        /// whole tileset rather than one tile.
        /// </summary>
        internal static TaskParameters TryCreateHybridFileFeedTask(ProcessingParametersHolder p)
        {
            if (!p.AmiraPrecomputeEnabled || p.AmiraPrecomputeSuspended)
            {
                Log.Info(typeof(ProcessingTaskCreator), "Hybrid File Feed task creation skipped. Amira precompute disabled");
                return null;
            }

            Log.Info(typeof(ProcessingTaskCreator), "Creating Hybrid File Feed task for " + p.TilesetParameters.Name);

            var t = new HybridLdmFeedTaskParameters
            {
                DeconvolutionPerformed = p.TilesetProcessingOptions.Deconvolution.On,
                RegistrationPerformed = p.TilesetProcessingOptions.Registration.On,
                InputDir = null,
                OutputDir = p.DataStorage.GetTilesetSubDirPath(p.TilesetParameters.Name, TilesetSubDirs.Stitching, p.TilesetProcessingOptions.VsVersion),
                TilesetImageWidth_px = GetTilesetImageWidth_px(p),
                TilesetImageHeight_px = GetTilesetImageHeight_px(p),
                CanvasMargin_px = GetCanvasMargin_px(p),
                TileSetName = p.TilesetParameters.Name,
                RecordHybridWriterActionsForDebug = p.TilesetProcessingOptions.HybridLdm.DebugHybridWriter
            };

            SetCommonProperties(p, t);

            return t;
        }

        /// <summary>
        /// When Nx or Ny exceeds 1, LowSlip is used regardless of the user's registration choice.
        /// Otherwise that choice is mapped, and null leaves the task default.
        /// </summary>
        private static TransformationType? DetermineBetweenCutsTransformationType(ProcessingParametersHolder p)
        {
            if (p.TilesetParameters.Nx > 1 || p.TilesetParameters.Ny > 1)
                return TransformationType.LowSlip;

            return ToPsTransformation(p.TilesetProcessingOptions.Registration.Transformation);
        }


        /// <summary>
        /// Slider maps to Sliding, RegularSlip to NoSlip, and any other value to null.
        /// </summary>
        private static TransformationType? ToPsTransformation(RegistrationTransformations transformation)
        {
            switch (transformation)
            {
                case RegistrationTransformations.Slider:
                    return TransformationType.Sliding;

                case RegistrationTransformations.RegularSlip:
                    return TransformationType.NoSlip;
                
                default:
                    return null;
            }
        }

        /// <summary>
        /// The same Stack object is handed to every task built from this holder. IsVs1Task is true
        /// for both Vs1 and Vs1oo.
        /// </summary>
        private static void SetCommonProperties(ProcessingParametersHolder p, VsTaskParameters pars)
        {
            pars.CutIndex = p.TileImage.CutIndex;
            pars.NumberOfEnergies = p.TileEnergyInfo.Ne;
            pars.Stack = p.Stack;
            pars.IsVs1Task = p.TilesetProcessingOptions.VsVersion == VsVersion.Vs1 || p.TilesetProcessingOptions.VsVersion == VsVersion.Vs1oo;
        }

        #endregion

        #region Live Tracker

        /// <summary>
        /// Returns null unless the image is at tile (0, 0) with the live tracker energy. That
        /// limits it to one task per cut and channel, which reads the Sectiongrid image and writes
        /// to the RawStream path.
        /// </summary>
        internal static TaskParameters CreateLiveTrackerTask(ProcessingParametersHolder p)
        {
            int iTileX = p.TileImage.X;
            int iTileY = p.TileImage.Y;

            // Compares the image's energy index with RefEnergyIndex, the same index the live
            // tracker cleanup uses for its slice.
            var isReferenceEnergy = p.TileImage.EnergyIndex == GetLiveTrackerEnergyIndex(p.TileEnergyInfo);
            var isCommonCorner = iTileX == LiveTrackerTileXIndex && iTileY == LiveTrackerTileYIndex;

            if ((!isReferenceEnergy) || (!isCommonCorner))
                return null;

            Log.Info(typeof(ProcessingTaskCreator),
                     "Creating Live Tracker pre-processing task for " + p.TilesetParameters.Name);

            var tileSetName = p.TilesetParameters.Name;
            var currentTile = p.TileImage;
            var nE = p.TileEnergyInfo.Ne;
            var ds = p.DataStorage;
            var ltParameters = new LiveTrackerTaskParameters
            {
                SourceImagePath = ds.GetTileImagePath(tileSetName, TilesetSubDirs.Sectiongrid, currentTile.CutIndex, currentTile.EnergyIndex, nE, currentTile.Channel, currentTile.X, currentTile.Y, p.TilesetProcessingOptions.VsVersion),
                ResultImagePath = GetLiveTrackerOutputImagePath(p.DataStorage, tileSetName, currentTile.CutIndex, currentTile.EnergyIndex, nE, currentTile.Channel, currentTile.X, currentTile.Y, p.TilesetProcessingOptions.VsVersion),
                MaxResultWidth = p.TilesetProcessingOptions.LiveTracker.LiveTrackerMaxResultWidth,
                MedianRadius = p.TilesetProcessingOptions.LiveTracker.LiveTrackerMedianRadius,
                GaussStDev = p.TilesetProcessingOptions.LiveTracker.LiveTrackerGaussStDev
            };

            return ltParameters;
        }

        /// <summary>
        /// Places live tracker results in the RawStream subfolder with the usual tile image path
        /// scheme.
        /// </summary>
        private static string GetLiveTrackerOutputImagePath(DataStorageSettings dataStorage, 
                                                           string tilesetName, 
                                                           int cutIndex, 
                                                           int energyIndex, 
                                                           int numberOfEnergies, 
                                                           int channel, 
                                                           int tileXIndex, 
                                                           int tileYIndex,
                                                           VsVersion vsVersion)
        {
            return dataStorage.GetTileImagePath(tilesetName, TilesetSubDirs.RawStream, cutIndex, energyIndex, numberOfEnergies, channel, tileXIndex, tileYIndex, vsVersion);
        }

        #endregion
    }
}
