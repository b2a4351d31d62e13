/*
 * Checks ProcessingTaskCreator on its own: which tasks one raw image brings, and how the
 * registration, stitching, hybrid feed, live-tracker and slice clean-up tasks are filled in from a
 * ProcessingParametersHolder. Holder builds that input from small fixed numbers, so sizes and
 * slice indexes can be worked out by hand.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using BraroTec.ProcessingService.TaskDefinitions;
using BraroTec.ProcessingService.TaskDefinitions.DataStructures;
using BraroTec.ProcessingService.TaskDefinitions.Enums;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.Extensions;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures;
using Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing;
using Xunit;

namespace Plugin.SEM.Tests
{
    public class ProcessingTaskCreatorTests
    {
        /// <summary>
        /// A holder for the image of a tileset of tiles + 1 columns and tiles rows (1000 x 800 px
        /// tiles), reference energy 1, registration and deconvolution on, all slices in one sub-stack.
        /// </summary>
        internal static ProcessingParametersHolder Holder(int cut, int energy, int x, int y, int energies = 3,
            bool hybrid = false, int tiles = 2, List<SubStack> subStacks = null)
        {
            // The 5 % border matches the canvas margins expected below: 50 px on a 1000 px tile
            // and 25 px on 500 px.
            var options = new ProcessingOptions { CanvasBorderSizePercent = 0.05 };
            options.Registration.On = options.Deconvolution.On = true;
            options.Registration.Transformation = RegistrationTransformations.Slider;
            options.HybridLdm.On = hybrid;
            var energyInfo = new EnergyStackInfo();
            energyInfo.FromMeaSettings(new MeaSettings { NumberOfUsedEnergyLevels = energies, UsedEnergiesReferenceEnergyIndex = energies > 1 ? 1 : 0 });
            var tileset = new TilesetParameters { Name = "T", Nx = tiles + 1, Ny = tiles, OverlapX = 0.25, OverlapY = 0.5, ScanSetForSingleTile = new ScanSet() };
            // TileImageInfo is given y ahead of x, then cut and energy.
            return new ProcessingParametersHolder(new DataStorageSettings("data"), tileset, energyInfo, options, false,
                subStacks ?? new List<SubStack> { new SubStack(0, 99, false) }) { TileImage = new TileImageInfo(y, x, cut, energy, 0, 1000, 800) };
        }

        /// <summary>
        /// Nx is 3 and Ny 2, so x 2, y 1 is the last tile. Energy 0 of three brings nothing, as 1
        /// is the reference. One energy brings no deconvolution of either kind. Cut 1 gets a
        /// substitute, while cuts 2 and 3 get real deconvolutions. The first tile gets no
        /// stitching, and the hybrid feed comes only with hybrid on.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 2, 1, 1, false, "TileStackRegistration,StitchingAndStackRegistration")]
        [InlineData(1, 1, 2, 1, 3, false, "TileStackRegistration,DeconvolutionSubstitute,StitchingAndStackRegistration")]
        [InlineData(2, 1, 0, 0, 3, false, "TileStackRegistration,Deconvolution")]
        [InlineData(2, 0, 2, 1, 3, false, "")]
        [InlineData(3, 1, 2, 1, 3, true, "TileStackRegistration,Deconvolution,StitchingAndStackRegistration,HybridLdmFeed")]
        public void RawImageAcquiredPlansTheTasksDueForTheImage(int cut, int energy, int x, int y, int energies, bool hybrid, string kinds)
        {
            Assert.Equal(kinds, Helpers.Kinds(ProcessingTaskCreator.RawImageAcquired(Holder(cut, energy, x, y, energies, hybrid))));
        }

        [Fact]
        public void RawImageAcquiredWithoutSubStackPlansNothing()
        {
            // With no sub-stack, even the image that otherwise brings four tasks brings none.
            Assert.Empty(ProcessingTaskCreator.RawImageAcquired(Holder(3, 1, 2, 1, 3, true, subStacks: new List<SubStack>())));
        }

        [Fact]
        public void SizesAndCanvasMarginFollowTheReducedArea()
        {
            var p = Holder(0, 1, 0, 0, hybrid: true);
            var stitching = (StitchingAndStackRegistrationTaskParameters)ProcessingTaskCreator.CreateStitchingTask(p);
            var feed = (HybridLdmFeedTaskParameters)ProcessingTaskCreator.TryCreateHybridFileFeedTask(p);
            // Feed size: 1000 + 2 x 1000 x (1 - 0.25) = 2500 wide and 800 + 800 x (1 - 0.5) = 1200
            // high. The margin is 0.05 x 1000 = 50.
            Assert.Equal(new[] { 1000, 800, 50, 2500, 1200 }, new[] { stitching.TileWidthDefinedByUser, stitching.TileHeightDefinedByUser,
                stitching.CanvasMargin_px, feed.TilesetImageWidth_px, feed.TilesetImageHeight_px });

            // The reduced area keeps half the width and a quarter of the height, giving 500 x 200
            // with margin 25. The feed then spans that one area, not the grid.
            p.TilesetParameters.ScanSetForSingleTile.ReducedArea = new Rect(0.25, 0.25, 0.5, 0.25);
            stitching = (StitchingAndStackRegistrationTaskParameters)ProcessingTaskCreator.CreateStitchingTask(p);
            feed = (HybridLdmFeedTaskParameters)ProcessingTaskCreator.TryCreateHybridFileFeedTask(p);
            Assert.Equal(new[] { 500, 200, 25, 500, 200 }, new[] { stitching.TileWidthDefinedByUser, stitching.TileHeightDefinedByUser,
                stitching.CanvasMargin_px, feed.TilesetImageWidth_px, feed.TilesetImageHeight_px });
        }

        [Theory]
        [InlineData(2, TransformationType.LowSlip)]
        [InlineData(1, TransformationType.Sliding)]
        public void BetweenCutsTypeIsLowSlipForMultiTileSets(int columns, TransformationType expected)
        {
            // tiles 1 gives a 2 x 1 set. Setting Nx to 1 leaves a single tile, which keeps
            // Sliding, while two columns take LowSlip.
            var p = Holder(0, 1, 0, 0, tiles: 1);
            p.TilesetParameters.Nx = columns;
            Assert.Equal(expected, ((TileStackRegistrationTaskParameters)ProcessingTaskCreator.CreateRegistrationTask(p)).BetweenCutsTransformType);
        }

        /// <summary>
        /// Without registration or deconvolution, stitching reads the corrected images. With one
        /// energy, deconvolution is passed over for registration. With three energies and both on,
        /// it reads the deconvolution output.
        /// </summary>
        [Theory]
        [InlineData(false, false, 3, TilesetSubDirs.Correct)]
        [InlineData(true, true, 1, TilesetSubDirs.Registration)]
        [InlineData(true, true, 3, TilesetSubDirs.Deconvolution)]
        public void StitchingReadsTheLatestStage(bool registration, bool deconvolution, int energies, TilesetSubDirs input)
        {
            var p = Holder(0, 0, 0, 0, energies);
            p.TilesetProcessingOptions.Registration.On = registration;
            p.TilesetProcessingOptions.Deconvolution.On = deconvolution;
            var t = (VsTaskParameters)ProcessingTaskCreator.CreateStitchingTask(p);
            Assert.Equal(p.DataStorage.GetTilesetSubDirPath("T", input, VsVersion.Vs1), t.InputDir);
        }

        [Fact]
        public void LiveTrackerTaskOnlyForTheReferenceEnergyAtTheFirstTile()
        {
            Assert.Null(ProcessingTaskCreator.CreateLiveTrackerTask(Holder(2, 0, 0, 0)));
            Assert.Null(ProcessingTaskCreator.CreateLiveTrackerTask(Holder(2, 1, 1, 0)));
            var t = (LiveTrackerTaskParameters)ProcessingTaskCreator.CreateLiveTrackerTask(Holder(2, 1, 0, 0));
            // Slice 7 is cut 2 at three energies plus reference energy 1: 2 x 3 + 1.
            Assert.Equal(Path.Combine("data", "T", "Vs1", "RawStream", "slice00007_ch0_x0_y0.tif"), t.ResultImagePath);
        }

        [Fact]
        public void SliceCleanUpListsEveryTileFileAndTheStitchedImagesOfTheCut()
        {
            var t = (SliceCleanUpTaskParameters)ProcessingTaskCreator.CreateSliceCleanUpTask(Holder(2, 0, 0, 0, energies: 2, tiles: 1), 2, "P");

            // Two energies of a 2 x 1 tileset: registration and deconvolution of each tile, and one stitched image.
            Assert.Equal(2 * (2 * 2 + 1), t.FilePathsToDelete.Count);
            // Slices 4 and 5 are cut 2's two energies. The paths cover energy 1 though the
            // holder's image is at energy 0, and x-1_y-1 names the stitched image.
            Assert.Equal(new[] { 4, 5 }, new[] { t.StartSliceIndex, t.EndSliceIndex });
            Assert.Contains(Path.Combine("data", "T", "Vs1", "Deconvolution", "cut00002_e1_x1_y0.tif"), t.FilePathsToDelete);
            Assert.Contains(Path.Combine("data", "T", "Vs1", "Stitching", "cut00002_e1_x-1_y-1.tif"), t.FilePathsToDelete);
        }
    }
}
