/*
 * Answers questions about neighbouring cuts, where a cut is the group of planes whose plane index
 * divided by the number of used energy levels gives the same value. Both public methods read the
 * plane infos from the stored acquisition parameters and sort them by plane index. They drop
 * deleted planes, then use IsBoundToNext to decide whether adjacent cuts are joined.
 */
using Plugin.SEM.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
	public class PlanesSearcher
	{
		private readonly ISemAcquisitionParametersNoExtDep acq;

		public PlanesSearcher(ISemAcquisitionParametersNoExtDep acq)
		{
			this.acq = acq;
		}

		public bool GetNeighbourCutIfAvailable(int cut, SearchDirection searchDirection, out int nearestCut)
		{
			nearestCut = -1;
			var noe = acq.MeaSettings.NumberOfUsedEnergyLevels;
			// Integer division maps planes to cuts: with 3 energy levels, plane 7 belongs to cut
			// 2.
			var search = acq.ProcessingParameters.PlaneInfos.Values.ToList()
							.Where(x => (x.PlaneIndex) / noe == cut);

			// The next cut is reached only when this cut is bound onwards; the previous cut's own
			// onward binding is tested below.
			if (searchDirection == SearchDirection.Next && search.Any(x => !x.IsBoundToNext))
			{
				return false;
			}

			var searchList = acq.ProcessingParameters.PlaneInfos.Values.ToList()
							.OrderBy(x => x.PlaneIndex);

			List<ISemPlaneInfo> neighborCuts;
			if (searchDirection == SearchDirection.Previous)
			{
				// Reversing puts the planes nearest below the cut first, so First() further down
				// gives the closest earlier cut.
				neighborCuts =
							searchList.Reverse()
							.Where(x => (x.PlaneIndex) / noe < cut)
							.Where(x => x.IsDeleted == false).ToList();
			}
			else
			{
				neighborCuts =
							searchList
							.Where(x => (x.PlaneIndex) / noe > cut)
							.Where(x => x.IsDeleted == false).ToList();
			}

			// this should be an uninterupted sequence - so if we are here previous cut always exist
			if (neighborCuts.Count >= noe)
			{
				// Previous succeeds only if the first noe planes in that reversed list are all
				// bound onward.
				if (searchDirection == SearchDirection.Previous && neighborCuts.Take(noe).Any(x => !x.IsBoundToNext))
				{
					return false;
				}
				nearestCut = neighborCuts.First().PlaneIndex / noe;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Counts planes, not cuts: with 2 levels and 2 requested cuts after cut 4, planes 10 to 13
		/// must all be present and undeleted, and planes 10, 11 and 12 bound onward.
		/// </summary>
		public bool HasConsecutiveCuts(int cut, SearchDirection searchDirection, int requestedCount)
		{
			var noe = acq.MeaSettings.NumberOfUsedEnergyLevels;
			var searchList = acq.ProcessingParameters.PlaneInfos.Values.ToList()
							.OrderBy(x => x.PlaneIndex);
			List<ISemPlaneInfo> neighborCuts;
			if (searchDirection == SearchDirection.Previous)
			{
				neighborCuts =
					searchList
						.Reverse()
						.Where(x => (x.PlaneIndex) / noe < cut)
						.TakeWhile(x => (x.PlaneIndex) / noe >= (cut - requestedCount))
						.Where(x => x.IsDeleted == false).ToList();
			}
			else
			{

				neighborCuts =
					searchList
						.Where(x => (x.PlaneIndex) / noe > cut)
						.TakeWhile(x => (x.PlaneIndex) / noe <= (cut + requestedCount))
						.Where(x => x.IsDeleted == false).ToList();
			}


			if (neighborCuts.Count() == (requestedCount * noe))
			{
				// The binding of the last plane in list order is not checked.
				return neighborCuts.Take(requestedCount * noe - 1).All(x => x.IsBoundToNext);
			}

			return false;
		}

		List<int> PlanesToCuts(List<int> planes)
		{
			var noe = acq.MeaSettings.NumberOfUsedEnergyLevels;
			// With 2 levels, planes 4, 5 and 6 give cuts 2 and 3.
			return planes.Select(x => x / noe).Distinct().ToList();
		}
	}
}
