// Stand-in for the client of the processing service, the image-processing server that runs the
// tasks: it keeps each task handed to it, in the order received, and writes one line per task. It
// processes no images.
using System;
using System.Collections.Generic;
using BraroTec.ProcessingService.TaskDefinitions;

namespace BraroTec.ProcessingService
{
    public class ProcessingServiceClient
    {
        private readonly List<TaskParameters> receivedTasks = new List<TaskParameters>();

        /// <summary>
        /// The tasks handed to the service, oldest first.
        /// </summary>
        public List<TaskParameters> ReceivedTasks
        {
            get { lock (receivedTasks) return new List<TaskParameters>(receivedTasks); }
        }

        public void EnqueueTask(TaskParameters task)
        {
            lock (receivedTasks) receivedTasks.Add(task);
            Console.WriteLine($"Processing service received {task.GetType().Name}, cut {(task as VsTaskParameters)?.CutIndex.ToString() ?? "-"}");
        }
    }
}
