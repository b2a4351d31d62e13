using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Interfaces;
using BraroTec.ProcessingService;
using BraroTec.ProcessingService.TaskDefinitions;
using BraroTec.ProcessingService.TaskDefinitions.DataStructures;
using BraroTec.ProcessingService.TaskDefinitions.Enums;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
	/// <summary>
	/// Queues the planned tasks per tile layer and hands them to the processing service, highest
	/// priority first and, within a priority, oldest first, while processing is not suspended.
	/// </summary>
	public class SemProcessingManager : ISemProcessingManager
	{
		private readonly ProcessingServiceClient processingService;
		// Guards the queue, the suspend state and the layers held exclusively; the planner adds
		// from a background task while others call from their own threads.
		private readonly object sync = new object();
		private readonly List<Tuple<ITileLayer, TaskParameters, TaskPriority>> queue =
			new List<Tuple<ITileLayer, TaskParameters, TaskPriority>>();
		private readonly HashSet<ITileLayer> heldTileLayers = new HashSet<ITileLayer>();
		private bool isSuspended;

		public SemProcessingManager(ProcessingServiceClient processingService)
		{
			this.processingService = processingService;
		}

		public void SuspendProcessing()
		{
			lock (sync)
			{
				isSuspended = true;
			}
		}

		public void ResumeProcessing()
		{
			lock (sync)
			{
				isSuspended = false;
				Dispatch();
			}
		}

		public Task AbortTasksForTileLayerAsync(ITileLayer tileLayer)
		{
			lock (sync)
			{
				queue.RemoveAll(x => x.Item1 == tileLayer);
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Removes the layer's queued tasks of exactly the given type.
		/// </summary>
		public Task AbortTasksForTileLayerAsync(ITileLayer tileLayer, Type type)
		{
			lock (sync)
			{
				queue.RemoveAll(x => x.Item1 == tileLayer && x.Item2.GetType() == type);
			}
			return Task.CompletedTask;
		}

		public void UpdateTasksForTileLayer(ITileLayer tileLayer, List<string> taskParametersNames, Stack stack)
		{
			lock (sync)
			{
				foreach (VsTaskParameters task in queue.Where(x => x.Item1 == tileLayer).Select(x => x.Item2).OfType<VsTaskParameters>())
				{
					if (taskParametersNames.Contains(task.GetType().Name))
					{
						task.Stack = stack;
					}
				}
			}
		}

		/// <summary>
		/// Waits until no other holder has the tile layer; other layers never wait for it.
		/// </summary>
		public IDisposable GetExclusiveAccess(ITileLayer tileLayer)
		{
			lock (sync)
			{
				while (heldTileLayers.Contains(tileLayer))
				{
					Monitor.Wait(sync);
				}
				heldTileLayers.Add(tileLayer);
			}
			return new ExclusiveAccess(() =>
			{
				lock (sync)
				{
					heldTileLayers.Remove(tileLayer);
					Monitor.PulseAll(sync);
				}
			});
		}

		/// <summary>
		/// Null tasks are dropped. Without an access object the layer's exclusive access is taken
		/// for the call; with one, the call runs under the caller's.
		/// </summary>
		public void AddTasksToQueue(
			ITileLayer tileLayer,
			List<TaskParameters> newTasks,
			TaskPriority taskPriority = TaskPriority.High,
			IDisposable accessObject = null)
		{
			using (accessObject == null ? GetExclusiveAccess(tileLayer) : null)
			{
				lock (sync)
				{
					queue.AddRange(newTasks.Where(t => t != null).Select(t => Tuple.Create(tileLayer, t, taskPriority)));
					Dispatch();
				}
			}
		}

		/// <summary>
		/// Queues at Low priority the clean-up of the tileset's hybrid LDM files (its Stitching
		/// folder), live tracker results (its RawStream folder) and processed folder.
		/// </summary>
		public void AddTilesetCleanUpTask(ITileLayer tileLayer, ProcessingParametersHolder paramsHolder, IDisposable accessObject = null)
		{
			string name = paramsHolder.TilesetParameters.Name;
			VsVersion vsVersion = paramsHolder.TilesetProcessingOptions.VsVersion;
			TaskParameters task = ProcessingTaskCreator.CreateTilesetCleanUpTask(
				paramsHolder,
				paramsHolder.DataStorage.GetTilesetSubDirPath(name, TilesetSubDirs.Stitching, vsVersion),
				paramsHolder.DataStorage.GetTilesetSubDirPath(name, TilesetSubDirs.RawStream, vsVersion),
				paramsHolder.DataStorage.GetTilesetDirPath(name, vsVersion)
			);
			AddTasksToQueue(tileLayer, new List<TaskParameters> { task }, TaskPriority.Low, accessObject);
		}

		/// <summary>
		/// Hands the queued tasks to the processing service while not suspended. Call under sync.
		/// </summary>
		private void Dispatch()
		{
			// Sorted once per call. OrderBy is stable, so the oldest task of the highest priority
			// comes first.
			foreach (Tuple<ITileLayer, TaskParameters, TaskPriority> next in queue.OrderBy(x => x.Item3).ToList())
			{
				if (isSuspended)
				{
					return;
				}
				queue.Remove(next);
				processingService.EnqueueTask(next.Item2);
			}
		}

		private class ExclusiveAccess : IDisposable
		{
			private readonly Action release;

			public ExclusiveAccess(Action release)
			{
				this.release = release;
			}

			public void Dispose()
			{
				release();
			}
		}
	}
}
