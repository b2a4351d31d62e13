using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures;

namespace Plugin.SEM.Infrastructure.Extensions
{
    /// <summary>
    /// Extension methods that fill the tileset and energy descriptions from the host's tile layer
    /// and the acquisition settings.
    /// </summary>
    public static class Extensions
    {
        public static void FromTileLayer(this TilesetParameters parameters, ITileLayer tileLayer, ISemAcquisitionParametersNoExtDep acq)
        {
            parameters.Name = tileLayer.DisplayName;
            parameters.Nx = tileLayer.Columns;
            parameters.Ny = tileLayer.Rows;
            parameters.OverlapX = tileLayer.OverlapX;
            parameters.OverlapY = tileLayer.OverlapY;
            parameters.ScanSetForSingleTile = acq.ScanSetForSingleTile;
        }

        /// <summary>
        /// Takes the used energy levels, with the reference energy placed last.
        /// </summary>
        public static void FromMeaSettings(this EnergyStackInfo energyInfo, MeaSettings meaSettings)
        {
            energyInfo.Ne = meaSettings.NumberOfUsedEnergyLevels;
            energyInfo.RefEnergyIndex = meaSettings.UsedEnergiesReferenceEnergyIndex;
            energyInfo.OrderedEnergyPositions = EnergyHelper.CreateCorrectEnergyPermutation(energyInfo.Ne, energyInfo.RefEnergyIndex);
        }
    }
}
