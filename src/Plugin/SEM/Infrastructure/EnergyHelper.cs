using System;
using System.Linq;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// Relates the planes of a tile layer to cuts and energies. Planes are numbered cut by cut,
    /// so plane p belongs to cut p / NumberOfUsedEnergyLevels.
    /// </summary>
    public static class EnergyHelper
    {
        /// <summary>
        /// The energies 0..count-1 with the reference energy swapped with the last, so that it comes
        /// last. The swap is its own inverse: the array gives both the order and the positions.
        /// </summary>
        public static int[] CreateCorrectEnergyPermutation(int count, int referenceIndex)
        {
            int[] permutation = Enumerable.Range(0, count).ToArray();
            if (count > 0)
            {
                permutation[referenceIndex] = count - 1;
                permutation[count - 1] = referenceIndex;
            }
            return permutation;
        }

        public static int GetNumberOfAcquiredSlices(ITileLayer tileLayer, ISemAcquisitionParametersNoExtDep acq)
        {
            return tileLayer.PlaneInfos.Count;
        }

        /// <summary>
        /// The first and last cut of the acquired planes; 0 and -1 when no plane is acquired.
        /// </summary>
        public static void GetAcquiredCutsRange(ITileLayer tileLayer, ISemAcquisitionParametersNoExtDep acq, out int firstCut, out int lastCut)
        {
            firstCut = 0;
            lastCut = -1;
            if (tileLayer.PlaneInfos.Count == 0)
                return;

            // Zero energy levels counts as one, as in ProcessingHelpers.
            int noe = Math.Max(acq.MeaSettings.NumberOfUsedEnergyLevels, 1);
            firstCut = tileLayer.PlaneInfos.Keys.Min() / noe;
            lastCut = tileLayer.PlaneInfos.Keys.Max() / noe;
        }

        /// <summary>
        /// The acquired planes plus those of the cuts the job has still to perform.
        /// </summary>
        public static int GetNumberOfAcquiredAndPlannedSlices(ITileLayer tileLayer, ISemAcquisitionParametersNoExtDep acq, IVsJobSettings jobSettings)
        {
            int plannedCuts = jobSettings.TotalNumberOfSlices - jobSettings.TotalNumberOfSlicesPerformed;
            return GetNumberOfAcquiredSlices(tileLayer, acq) + plannedCuts * acq.MeaSettings.NumberOfUsedEnergyLevels;
        }
    }
}
