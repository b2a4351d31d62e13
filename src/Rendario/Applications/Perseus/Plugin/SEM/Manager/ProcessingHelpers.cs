using Plugin.SEM.Infrastructure;
using Plugin.SEM.Model.Project;
using Plugin.SEM.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using BraroTec.ProcessingService.TaskDefinitions.DataStructures;
using SubStack = BraroTec.ProcessingService.TaskDefinitions.DataStructures.SubStack;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public static class ProcessingHelpers
    {
        /// <summary>
        /// Generates substacks based on provided semPlaneInfo data and the count of energies per slice.
        /// </summary>
        /// <param name="inf">SEM Information data for each and every plane.</param>
        /// <param name="energiesCount">Count of energies per slice.</param>
        /// <param name="originator">A unique string that identifies the caller, used when logging.</param>
        /// <returns>The list of Substack objects.</returns>
        public static List<SubStack> GenerateSubstacks(List<ISemPlaneInfo> inf, int energiesCount, string originator)
        {
            // Only complete cuts whose planes are all undeleted reach the loop, so gaps in Item1
            // mark skipped cuts.
            var aggregated = AggregatePlanes(inf, energiesCount);

            var substackStart = 0;
            var substackEnd = 0;
            var resetsSubstack = false;
            var substacks = new List<SubStack>();

            for (var i = 0; i < aggregated.Count; i++)
            {
                var cut = aggregated[i]; //zero-leveled
                // The current item joins the previous one only if they are adjacent and the
                // previous one is bound onwards.
                var previousWithCurrent = i > 0 ? (aggregated[i - 1].Item1 == cut.Item1 - 1 && aggregated[i - 1].Item2) : false;
                var nextWithCurrent = i < aggregated.Count - 1 ? (aggregated[i + 1].Item1 == cut.Item1 + 1) : false;
                var previous = i > 0 ? aggregated[i - 1] : null;

                if (!previousWithCurrent)
                {
                    // A substack resets when the item before it exists but was not bound onwards;
                    // the first item never resets.
                    resetsSubstack = previous?.Item2 == false;
                    substackStart = cut.Item1;
                }

                // A substack closes at a gap or at an item not bound onwards, so each one ends on
                // a single index.
                if (!nextWithCurrent || (nextWithCurrent && !cut.Item2))
                {
                    substackEnd = cut.Item1;
                    substacks.Add(new SubStack(substackStart, substackEnd, resetsSubstack));
                }
            }

            if (substacks.Any())
            {
                // Aggregate is reached only when the list is non-empty, since it throws on an
                // empty sequence.
                Log.Trace(typeof(ProcessingHelpers), $"{originator}: {substacks.Select(x => $"{x.StartSliceIndex} - {x.EndSliceIndex}").Aggregate((x, y) => x + ", " + y)}");
            }

            return substacks;
        }

        /// <summary>
        /// Aggregates the provided cuts so that the resulting list can be later used 
        /// to describe the forming substacks.
        /// Each returned tuple contains the slice index in the first position and
        /// a boolean flag that is true when the substack resets at and after the
        /// given slice index/cut.
        /// </summary>
        /// <remarks>
        /// This method is designed to return a list of substacks that have valid ends.
        /// This means that an unfinished substack will be omitted from the result.
        /// </remarks>
        /// <param name="inf">SEM Information data for each and every plane.</param>
        /// <param name="energiesCount">Count of energies per slice.</param>
        /// <returns>The list of valid substacks.</returns>
        private static List<Tuple<int, bool>> AggregatePlanes(List<ISemPlaneInfo> inf, int energiesCount)
        {
            // Zero energies is treated as one, so each plane forms its own cut and the division
            // cannot fail.
            if (energiesCount == 0)
            {
                energiesCount = 1;
            }

            var aggregated = new List<Tuple<int, bool>>();
            var planesByCuts = inf
                .OrderBy(x => x.PlaneIndex)
                .ToList()
                .Split(x => x.PlaneIndex / energiesCount)
                .ToList();
            var wasReset = false;
            // A cut is kept only when it is complete and contains no deleted plane.
            foreach (var cut in planesByCuts)
            {
                if (cut.All(x => !x.IsDeleted) && cut.Count == energiesCount)
                {
                    // this is a valid cut, all planes are valid
                    cut.ForEach(x =>
                    {
                        // After a skipped cut only the first kept plane has its link cleared,
                        // because the flag is cleared right after it.
                        aggregated.Add(Tuple.Create(x.PlaneIndex, !wasReset && x.IsBoundToNext));
                        wasReset = false;
                    });
                }
                else
                {
                    // this is not a valid cut, mark that next cut resets, so we need a new substack
                    wasReset = cut.Any(x => !x.IsBoundToNext);
                }
            }

            return aggregated;
        }

        /// <summary>
        /// Adds missing entries as new records for the layer's keys with both flags set; existing
        /// entries are never changed.
        /// </summary>
        public static void FixPlaneInfos(ITileLayer tileLayer, ISemAcquisitionParametersNoExtDep acq)
        {
            foreach (int key in tileLayer.PlaneInfos.Keys)
            {
                if (!acq.ProcessingParameters.PlaneInfos.ContainsKey(key))
                {
                    SemPlaneInfo planeInfo = new SemPlaneInfo(key, true, true);
                    acq.ProcessingParameters.PlaneInfos.AddOrUpdate(key, planeInfo, (current, e) => planeInfo);
                }
            }
        }
    }
}
