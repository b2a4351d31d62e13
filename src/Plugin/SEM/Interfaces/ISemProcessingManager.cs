/*
 * Declares the contract for queueing processing tasks per tile layer. Callers add task lists at a
 * priority, or a tileset cleanup task, optionally passing an IDisposable access object, the type
 * GetExclusiveAccess returns. They can abort a layer's tasks, or only those of one type, update
 * them with parameter names and a stack, and suspend or resume processing as a whole.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing;
using Maps.Plugins.Interfaces;
using BraroTec.ProcessingService.TaskDefinitions;
using BraroTec.ProcessingService.TaskDefinitions.Enums;
using Datastructures = BraroTec.ProcessingService.TaskDefinitions.DataStructures;

namespace Plugin.SEM.Interfaces
{
    public interface ISemProcessingManager
    {
        void SuspendProcessing();
        void ResumeProcessing();

        Task AbortTasksForTileLayerAsync(ITileLayer tileLayer);
        Task AbortTasksForTileLayerAsync(ITileLayer tileLayer, Type type);
        void UpdateTasksForTileLayer(ITileLayer tileLayer, List<string> taskParametersNames, Datastructures::Stack stack);

        IDisposable GetExclusiveAccess(ITileLayer tileLayer);

        void AddTasksToQueue(
            ITileLayer tileLayer,
            List<TaskParameters> newTasks,
            TaskPriority taskPriority = TaskPriority.High,
            IDisposable accessObject = null);

        void AddTilesetCleanUpTask(ITileLayer tileLayer, ProcessingParametersHolder paramsHolder, IDisposable accessObject = null);
    }
}
