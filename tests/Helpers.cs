using System.Collections.Generic;
using System.Linq;
using BraroTec.ProcessingService.TaskDefinitions;
using Plugin.SEM.Model.Project;
using Xunit;

// PublicStates is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.SEM.Tests
{
    static class Helpers
    {
        /// <summary>
        /// Acquisition parameters with planes 0..planes-1, each bound onwards and not processed.
        /// </summary>
        public static SemAcquisitionParameters Acq(int energies, int planes)
        {
            var acq = new SemAcquisitionParameters();
            acq.MeaSettings.NumberOfUsedEnergyLevels = energies;
            for (var i = 0; i < planes; i++)
                acq.ProcessingParameters.PlaneInfos[i] = new SemPlaneInfo(i);
            return acq;
        }

        public static SemPlaneInfo Plane(this SemAcquisitionParameters acq, int index)
        {
            return (SemPlaneInfo)acq.ProcessingParameters.PlaneInfos[index];
        }

        /// <summary>
        /// The kinds of the tasks, without "TaskParameters", comma separated.
        /// </summary>
        public static string Kinds(IEnumerable<TaskParameters> tasks)
        {
            return string.Join(",", tasks.Select(t => t.GetType().Name.Replace("TaskParameters", "")));
        }
    }
}
