/*
 * Plans the image-processing work for SEM tile layers and hands it to an ISemProcessingManager as
 * lists of task parameters with a priority. Each entry point reads the tile layer's acquisition
 * parameters through projectHelper and builds ProcessingOptions from the project and tileset
 * settings. It then builds one ProcessingParametersHolder per tile, cut or energy, and asks
 * ProcessingTaskCreator for the tasks to queue. Acquisition simulations run on background tasks
 * kept in the tasks dictionary, one per tile layer, so that AbortAcquisitionSimulationAsync can
 * find and cancel them. The manager is suspended or resumed to match the project's
 * IsProcessingSuspended setting, both at construction and whenever the relevant settings change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Datastructures;
using Rendario.Applications.Perseus.Plugin.SEM.MEAProcessing;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.Extensions;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using BraroTec.ProcessingService.TaskDefinitions;
using BraroTec.ProcessingService.TaskDefinitions.DataStructures;
using BraroTec.ProcessingService.TaskDefinitions.Enums;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
	public class ProcessingPlannerService
	{
		private readonly ISemProcessingManager manager;
		private readonly DataStorageSettings dataStorage;
		private readonly IProcessingHelperNoExtDep projectHelper;

		/// <summary>
		/// Holds at most one running simulation per tile layer. The stored task is the
		/// continuation, not the simulation body, paired with the token source that cancels the
		/// body. Entries are removed either by that continuation or by
		/// AbortAcquisitionSimulationAsync, whichever comes first.
		/// </summary>
		private readonly ConcurrentDictionary<ITileLayer, Tuple<Task, CancellationTokenSource>> tasks =
			new ConcurrentDictionary<ITileLayer, Tuple<Task, CancellationTokenSource>>();

		public ProcessingPlannerService(
			ISemProcessingManager manager,
			IProcessingHelperNoExtDep projectHelper,
			DataStorageSettings dataStorage
		)
		{
			this.manager = manager;
			this.dataStorage = dataStorage;
			this.projectHelper = projectHelper;

			// The handler is attached before the first state sync, and the constructor then
			// applies the current setting directly, so the manager matches the settings even if no
			// change event ever fires.
			projectHelper.SemProjectSettingsChanged += ProjectHelper_SemProjectSettingsChanged;

			UpdateProcessingState();
		}

		#region EventHandlers

		private void ProjectHelper_SemProjectSettingsChanged(object sender, EventArgs<string> e)
		{
			// Only these two setting names cause a re-evaluation; any other settings change leaves
			// the manager's suspend state as it is.
			if (e.Data == "IsProcessingSuspended" || e.Data == "SemProjectSettings")
			{
				UpdateProcessingState();
			}
		}

		private void VsJobSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsProcessingSuspended")
			{
				UpdateProcessingState();
			}
		}

		#endregion

		private void UpdateProcessingState()
		{
			// Any missing link in the settings chain counts as not suspended, so the manager is
			// resumed.
			if (projectHelper.SemProjectSettings?.VsJobSettings?.IsProcessingSuspended == true)
			{
				manager.SuspendProcessing();
			}
			else
			{
				manager.ResumeProcessing();
			}
		}

		public Task SimulateAcquisitionAsync(
			ITileLayer tileLayer,
			bool onlyMissing = true,
			ProcessingOptions options = null,
			bool useLivetracker = true,
			IDisposable accessObject = null,
			CancellationTokenSource cts = null
		)
		{
			// A caller-supplied source is stored in the dictionary as well, so an abort cancels
			// the caller's token too.
			CancellationTokenSource tempCts = cts ?? new CancellationTokenSource();
			// The same token is given to the Task constructor and to every per-cut enqueue call. A
			// cancel before the body starts leaves the task Canceled without running, and a cancel
			// later ends it through the ThrowIfCancellationRequested checks.
			CancellationToken token = tempCts.Token;
			// Main task
			Task parentTask = new Task(
				() =>
				{
					ISemAcquisitionParametersNoExtDep acq = projectHelper.GetTilesetParameters(tileLayer);
					int lastCutToProcess;
					int firstCutToProcess;
					// Both bounds are inclusive cut indices of what has been acquired so far; if
					// first is greater than last, the loop below queues nothing.
					EnergyHelper.GetAcquiredCutsRange(tileLayer, acq, out firstCutToProcess, out lastCutToProcess);
					if (options == null)
					{
						// Options are built inside the task, on the background thread, only when
						// the caller passed none.
						options = PrepareProcessingOptions(acq);
					}

					for (var iCut = firstCutToProcess; iCut <= lastCutToProcess; iCut++)
					{
						EnqueueTasksForCut(
							tileLayer,
							iCut,
							acq,
							options,
							token,
							onlyMissing,
							useLivetracker,
							accessObject
						);

						// Besides the token checks inside EnqueueTasksForCut, this check stops the
						// loop between cuts once cancellation is requested.
						if (tempCts.IsCancellationRequested)
						{
							break;
						}
					}
				},
				token
			);
			// sibling to remove tileLayer from the dictionary
			Task continueWith = parentTask.ContinueWith(x => tasks.TryRemove(tileLayer, out _));
			// Throws if a simulation for this tile layer is already registered. The entry is
			// added before Start so an abort can always find it.
			if (!tasks.TryAdd(tileLayer, Tuple.Create(continueWith, tempCts)))
			{
				throw new ArgumentException($@"A simulation is already running for {tileLayer.DisplayName}");
			}
			// The task is started only after the dictionary entry exists, so the continuation's
			// TryRemove cannot run before the entry is added.
			parentTask.Start();
			// The continuation is returned instead of the body. It completes normally whether the
			// body ran to completion, was canceled or faulted, and only after the dictionary entry
			// has been removed.
			return continueWith;
		}

		/// <summary>
		/// The tileLayer could remain partially processed.
		/// </summary>
		public async Task AbortAcquisitionSimulationAsync(ITileLayer tileLayer)
		{
			// Removed before cancelling, in one step with the lookup. The continuation's own
			// TryRemove then finds no entry and returns false.
			if (tasks.TryRemove(tileLayer, out Tuple<Task, CancellationTokenSource> tuple))
			{
				CancellationTokenSource cts = tuple.Item2;
				Task task = tuple.Item1;
				// Cancelling stops the simulation between tiles or cuts. Tasks it already queued
				// stay queued until the manager call below aborts them.
				cts.Cancel();
				// Awaiting the continuation does not rethrow the body's cancellation, so the abort
				// proceeds to the manager step.
				await task;
			}

			// Runs even when no simulation was registered, so tasks queued earlier for this layer
			// are aborted in every case.
			await manager.AbortTasksForTileLayerAsync(tileLayer);
		}

		/// <summary>
		/// Convenience overload that builds fresh options from the layer's own parameters; both
		/// cleanup entry points use it.
		/// </summary>
		private ProcessingParametersHolder PrepareParamsHolder(ITileLayer tileLayer)
		{
			ISemAcquisitionParametersNoExtDep acq = projectHelper.GetTilesetParameters(tileLayer);
			return PrepareParamsHolder(tileLayer, acq, PrepareProcessingOptions(acq));
		}

		public void EnqueueTasksForLastCutOnceMoreIfNeeded(
			ITileLayer tileLayer,
			bool stoppedPrematurly,
			bool forceUpdate
		)
		{
			Log.Info(this, $@"TileLayer: {tileLayer.DisplayName}");

			ISemAcquisitionParametersNoExtDep acq = projectHelper.GetTilesetParameters(tileLayer);
			// The non-short-circuit | evaluates both sides; with two bools the result is the same
			// as ||.
			if (acq.IsSelectedForAcquisition | forceUpdate) // if acquired or acquired and interrupted in the middle
			{
				bool multienergy = acq.MeaSettings.NumberOfUsedEnergyLevels > 1;
				int numberOfSlices = 0;

				// When stopped early or no job is running, only acquired slices count. During a
				// running job, planned slices are counted too (else branch).
				if (stoppedPrematurly || (!PublicStates.S.SBFIJob_IsRunning.V)) // In the middle of VS job or finished one
				{
					numberOfSlices = EnergyHelper.GetNumberOfAcquiredSlices(tileLayer, acq);

					// Check if multienergy and then maybe we have an incomplete cut because of stopping in the middle of a job.
					if (multienergy && stoppedPrematurly)
					{
						// Only the last acquired cut is needed here; if its acquisition was cut
						// short, some of its energies may be missing, so it and the previous cut
						// are stitched again.
						EnergyHelper.GetAcquiredCutsRange(
							tileLayer,
							acq,
							out int firstCutToProcess,
							out int lastCutToProcess
						);
						Log.Info(this, $@"Re-enqueue tasks for last cut with multienergies.");
						ISemAcquisitionParametersNoExtDep tempAcq = projectHelper.GetTilesetParameters(tileLayer);
						var searcher = new PlanesSearcher(tempAcq);

						ProcessingOptions options = PrepareProcessingOptions(tempAcq);

						// This local list shadows the simulation dictionary field of the same
						// name.
						var tasks = new List<TaskParameters>();

						// The previous cut is restitched only if the searcher finds one; for a
						// first cut only the last cut gets tasks.
						if (searcher.GetNeighbourCutIfAvailable(
							    lastCutToProcess,
							    SearchDirection.Previous,
							    out int previousCutIndex
						    ))
						{
							// Parameters target the bottom-right tile at the highest energy index
							// of the cut.
							ProcessingParametersHolder prevUpdatedParameters =
								GenerateParamsHolderForLastTileAndEnergy(
									tileLayer,
									tempAcq,
									previousCutIndex,
									options
								);
							tasks.Add(ProcessingTaskCreator.CreateStitchingTask(prevUpdatedParameters));
							tasks.Add(ProcessingTaskCreator.TryCreateHybridFileFeedTask(prevUpdatedParameters));
						}

						ProcessingParametersHolder updatedParameters = GenerateParamsHolderForLastTileAndEnergy(
							tileLayer,
							tempAcq,
							lastCutToProcess,
							options
						);
						tasks.Add(ProcessingTaskCreator.CreateStitchingTask(updatedParameters));
						tasks.Add(ProcessingTaskCreator.TryCreateHybridFileFeedTask(updatedParameters));

						manager.AddTasksToQueue(tileLayer, tasks);
					}
				}
				else // if acquisition ongoing
				{
					IVsJobSettings jobSettings = projectHelper.SemProjectSettings.VsJobSettings;

					numberOfSlices = EnergyHelper.GetNumberOfAcquiredAndPlannedSlices(
						tileLayer,
						acq,
						jobSettings
					);
				}

				// Type names of the task kinds that the manager is asked to update with the new
				// stack for this tile layer.
				var stackTypes = new List<string>
				{
					typeof(HybridLdmFeedTaskParameters).Name,
					typeof(StitchingAndStackRegistrationTaskParameters).Name,
					typeof(DeconvolutionTaskParameters).Name,
					typeof(TileStackRegistrationTaskParameters).Name
				};

				// The plane list is extended with planned planes, then grouped into substacks by
				// the number of energy levels in use.
				List<SubStack> substack = ProcessingHelpers.GenerateSubstacks(
					GeneratePlanedPlanesInfo(tileLayer, acq, numberOfSlices),
					acq.MeaSettings.NumberOfUsedEnergyLevels,
					tileLayer.DisplayName
				);

				var stack = new Stack();
				stack.AddRange(substack);

				manager.UpdateTasksForTileLayer(tileLayer, stackTypes, stack);
			}
		}

		private List<ISemPlaneInfo> GeneratePlanedPlanesInfo(
			ITileLayer tileLayer,
			ISemAcquisitionParametersNoExtDep acq,
			int numberOfSlices
		)
		{
			// Starts from the planes already recorded for the tileset.
			var result = acq.ProcessingParameters.PlaneInfos.Values.ToList();
			// with multienergy even already acquired slices need to get reprocessed
			int relevantNumberOfSlices = numberOfSlices - EnergyHelper.GetNumberOfAcquiredSlices(tileLayer, acq);

			if (acq.IsSelectedForAcquisition)
			{
				if (PublicStates.S.SBFIJob_IsRunning.V || PublicStates.S.SBFIJob_IsStopping.V ||
				    PublicStates.S.TestAcquireIsRunning.V)
				{
					// with multi energies add all slices in current cut
					int firstSliceInCurrentCut =
						(projectHelper.SemProjectSettings.VsJobSettings.TotalNumberOfSlicesPerformed - 1) *
						acq.MeaSettings.NumberOfUsedEnergyLevels;
					if (firstSliceInCurrentCut < 0)
					{
						firstSliceInCurrentCut = 0;
					}

					for (var i = 0; i < acq.MeaSettings.NumberOfUsedEnergyLevels; i++)
					{
						// Existing planes are not duplicated; only missing indices of the current
						// cut are added.
						if (!result.Any(x => x.PlaneIndex == firstSliceInCurrentCut + i))
						{
							result.Add(new SemPlaneInfo(firstSliceInCurrentCut + i));
						}
					}
				}

				// Extra planes continue after the highest known plane index, or from 0 if the list
				// is still empty.
				var additionalPlanes = Enumerable.Range(
						result.Any() ? result.Max(x => x.PlaneIndex) + 1 : 0,
						relevantNumberOfSlices
					)
					.Select(x => new SemPlaneInfo(x));

				result.AddRange(additionalPlanes);
			}

			return result;
		}

		private ProcessingOptions PrepareProcessingOptions(ISemAcquisitionParametersNoExtDep acq)
		{
			var processingOptions = new ProcessingOptions();
			IProcessingSettings projectSettings = projectHelper.SemSettingsService.Settings.Processing;
			// Project-wide processing settings are combined with the tileset's own processing
			// parameters.
			processingOptions.FromProjectAndTilesetParameters(projectSettings, acq.ProcessingParameters);
			return processingOptions;
		}

		private ProcessingParametersHolder PrepareParamsHolder(
			ITileLayer tileLayer,
			ISemAcquisitionParametersNoExtDep acq,
			ProcessingOptions options
		)
		{
			var tileLayerProcOptions = new TilesetParameters();
			tileLayerProcOptions.FromTileLayer(tileLayer, acq);

			var meaStack = new EnergyStackInfo();
			meaStack.FromMeaSettings(acq.MeaSettings);

			IVsJobSettings semJobSettings = projectHelper.SemProjectSettings.VsJobSettings;

			int numberOfSlices;
			// Since && binds tighter than ||, this reads "job not running, or layer not selected":
			// count acquired slices only. Planned slices are counted only for a selected layer
			// during a running job.
			if (PublicStates.S.SBFIJob_IsRunning.Value && !acq.IsSelectedForAcquisition ||
			    !PublicStates.S.SBFIJob_IsRunning.Value)
			{
				numberOfSlices = EnergyHelper.GetNumberOfAcquiredSlices(tileLayer, acq);
			}
			else
			{
				numberOfSlices = EnergyHelper.GetNumberOfAcquiredAndPlannedSlices(tileLayer, acq, semJobSettings);
			}

			List<SubStack> substack = ProcessingHelpers.GenerateSubstacks(
				GeneratePlanedPlanesInfo(tileLayer, acq, numberOfSlices),
				acq.MeaSettings.NumberOfUsedEnergyLevels,
				tileLayer.DisplayName
			);
			// TileImage is left unset here; every caller assigns it afterwards for the tile, cut
			// and energy it targets.
			return new ProcessingParametersHolder(
				dataStorage,
				tileLayerProcOptions,
				meaStack,
				options,
				acq.ProcessingParameters.AmiraPrecomputeSuspended,
				substack
			);
		}

		public Task AbortHybridFileGeneration(ITileLayer tileLayer)
		{
			Log.Info(this, $@"TileLayer: {tileLayer.DisplayName}");
			// Only tasks of the hybrid-file feed type are aborted for this layer.
			return manager.AbortTasksForTileLayerAsync(tileLayer, typeof(HybridLdmFeedTaskParameters));
		}

		public void EnqueueTasksForNeighborsReprocessing(ITileLayer tileLayer, int cutIndex)
		{
			Log.Info(this, $@"TileLayer: {tileLayer.DisplayName}");
			var tasks = new List<TaskParameters>();
			ISemAcquisitionParametersNoExtDep acq = projectHelper.GetTilesetParameters(tileLayer);
			int[] energyOrderingPermutation = EnergyHelper.CreateCorrectEnergyPermutation(
				acq.MeaSettings.NumberOfUsedEnergyLevels,
				acq.MeaSettings.UsedEnergiesReferenceEnergyIndex
			);

			// Single-energy layers get no reprocessing tasks, and an empty list is passed to the
			// queue.
			if (acq.MeaSettings.NumberOfUsedEnergyLevels > 1)
			{
				var searcher = new PlanesSearcher(acq);
				ProcessingOptions options = PrepareProcessingOptions(acq);
				tasks.AddRange(
					GenerateTasksForCutIfAvailable(
						tileLayer,
						acq,
						searcher,
						energyOrderingPermutation,
						cutIndex,
						SearchDirection.Previous,
						options
					)
				);
			}

			// Queued at Low priority.
			manager.AddTasksToQueue(tileLayer, tasks, TaskPriority.Low);
		}

		private List<TaskParameters> GenerateTasksForCutIfAvailable(
			ITileLayer tileLayer,
			ISemAcquisitionParametersNoExtDep acq,
			PlanesSearcher searcher,
			int[] energyOrderingPermutation,
			int cutIndex,
			SearchDirection searchDirection,
			ProcessingOptions options
		)
		{
			var tasks = new List<TaskParameters>();
			if (searcher.GetNeighbourCutIfAvailable(cutIndex, searchDirection, out int neighbourCutIndex))
			{
				// Three consecutive cuts in the search direction allow full deconvolution and
				// stitching; otherwise the else branch falls back to raw-image substitutes.
				if (searcher.HasConsecutiveCuts(neighbourCutIndex, searchDirection, 3))
				{
					Log.Info(this, $@"Reprocessing {searchDirection} cut");
					if (searchDirection == SearchDirection.Previous)
					{
						// For Previous, the index moves up by three before the parameters are
						// built. Example: neighbour 9 becomes 12, deconvolution targets cut 12,
						// and stitching targets cuts 11 and 12.
						neighbourCutIndex += 3;
					}

					List<ProcessingParametersHolder> paramsHolders =
						GenerateParamsHoldersForLastEnergy(tileLayer, acq, neighbourCutIndex, options);
					foreach (ProcessingParametersHolder item in paramsHolders)
					{
						// Deconvolution tasks are created only for tiles whose options have both
						// registration and deconvolution on.
						if (item.TilesetProcessingOptions.Registration.On &&
						    item.TilesetProcessingOptions.Deconvolution.On)
						{
							tasks.Add(ProcessingTaskCreator.CreateDeconvolutionTask(item));
						}
					}

					var spb = GenerateParamsHolderForLastTileAndEnergy(
						tileLayer,
						acq,
						neighbourCutIndex - 1,
						options
					);
					// Stitching runs with deconvolution off on this holder.
					spb.TilesetProcessingOptions.Deconvolution.On = false;
					tasks.Add(ProcessingTaskCreator.CreateStitchingTask(spb));

					var sp = GenerateParamsHolderForLastTileAndEnergy(
						tileLayer,
						acq,
						neighbourCutIndex,
						options
					);
					sp.TilesetProcessingOptions.Deconvolution.On = false;
					tasks.Add(ProcessingTaskCreator.CreateStitchingTask(sp));
				}
				else
				{
					Log.Info(
						this,
						$@"Reprocessing {searchDirection} cut using raw images (not enough neighbor cuts available)"
					);
					// The cut beyond the neighbour is also restitched from substitutes when it
					// exists.
					if (searcher.GetNeighbourCutIfAvailable(
						    neighbourCutIndex,
						    searchDirection,
						    out int nextNeighbourCutIndex
					    ))
					{
						ProcessingParametersHolder spb =
							GenerateParamsHolderForLastTileAndEnergy(
								tileLayer,
								acq,
								nextNeighbourCutIndex,
								options
							);
						spb.TilesetProcessingOptions.Deconvolution.On = false;
						// The substitute task comes before the stitching task for the same holder.
						tasks.Add(ProcessingTaskCreator.CreateDeconvolutionSubstituteTask(spb));
						tasks.Add(ProcessingTaskCreator.CreateStitchingTask(spb));
					}

					ProcessingParametersHolder sp = GenerateParamsHolderForLastTileAndEnergy(
						tileLayer,
						acq,
						neighbourCutIndex,
						options
					);
					sp.TilesetProcessingOptions.Deconvolution.On = false;
					tasks.Add(ProcessingTaskCreator.CreateDeconvolutionSubstituteTask(sp));
					tasks.Add(ProcessingTaskCreator.CreateStitchingTask(sp));
				}
			}
			else
			{
				Log.Info(
					this,
					$@"Reprocessing of {searchDirection} cut not needed, no previous next to reprocess"
				);
			}

			// Empty when no neighbour cut was found.
			return tasks;
		}

		private List<ProcessingParametersHolder> GenerateParamsHoldersForLastEnergy(
			ITileLayer tileLayer,
			ISemAcquisitionParametersNoExtDep acq,
			int nearestCut,
			ProcessingOptions options
		)
		{
			var paramsHolders = new List<ProcessingParametersHolder>();
			for (var i = 0; i < tileLayer.Rows; i++)
			{
				for (var j = 0; j < tileLayer.Columns; j++)
				{
					ProcessingParametersHolder p = PrepareParamsHolder(tileLayer, acq, options);
					// Covers every tile at the highest energy index, on channel 0.
					p.TileImage = new TileImageInfo(
						i,
						j,
						nearestCut,
						acq.MeaSettings.NumberOfUsedEnergyLevels - 1,
						0,
						tileLayer.TilePixelWidth,
						tileLayer.TilePixelHeight
					);
					paramsHolders.Add(p);
				}
			}

			return paramsHolders;
		}

		private ProcessingParametersHolder GenerateParamsHolderForLastTileAndEnergy(
			ITileLayer tileLayer,
			ISemAcquisitionParametersNoExtDep acq,
			int nearestCut,
			ProcessingOptions options
		)
		{
			ProcessingParametersHolder p = PrepareParamsHolder(tileLayer, acq, options);
			// Targets only the bottom-right tile (last row, last column) at the highest energy
			// index.
			p.TileImage = new TileImageInfo(
				tileLayer.Rows - 1,
				tileLayer.Columns - 1,
				nearestCut,
				acq.MeaSettings.NumberOfUsedEnergyLevels - 1,
				0,
				tileLayer.TilePixelWidth,
				tileLayer.TilePixelHeight
			);
			return p;
		}

		public void EnqueueTaskForPlaneCleanup(ITileLayer tileLayer, int cutIndex)
		{
			Log.Info(this, $@"TileLayer: {tileLayer.DisplayName}");

			ISemAcquisitionParametersNoExtDep acq = projectHelper.GetTilesetParameters(tileLayer);
			ProcessingOptions options = PrepareProcessingOptions(acq);
			ProcessingParametersHolder parametersHolder = PrepareParamsHolder(tileLayer, acq, options);

			// Tile 0,0 and energy 0 fill the required fields; the cleanup itself is keyed by
			// cutIndex.
			parametersHolder.TileImage = new TileImageInfo(
				0,
				0,
				cutIndex,
				0,
				0,
				tileLayer.TilePixelWidth,
				tileLayer.TilePixelHeight
			);

			TaskParameters task = ProcessingTaskCreator.CreateSliceCleanUpTask(
				parametersHolder,
				cutIndex,
				projectHelper.CurrentProject.DisplayName
			);

			// Plane cleanup runs at Low priority, above the live tracker cleanup below.
			manager.AddTasksToQueue(tileLayer, new List<TaskParameters> { task }, TaskPriority.Low);
		}

		public void EnqueueTaskForTilesetCleanup(ITileLayer tileLayer)
		{
			ProcessingParametersHolder parametersHolder = PrepareParamsHolder(tileLayer);
			manager.AddTilesetCleanUpTask(tileLayer, parametersHolder);
		}

		public void EnqueueTaskForLiveTrackerPlaneCleanup(ITileLayer tileLayer, int cutIndex)
		{
			Log.Info(this, $@"TileLayer: {tileLayer.DisplayName}");

			ProcessingParametersHolder parametersHolder = PrepareParamsHolder(tileLayer);

			parametersHolder.TileImage = new TileImageInfo(
				0,
				0,
				cutIndex,
				0,
				0,
				tileLayer.TilePixelWidth,
				tileLayer.TilePixelHeight
			);

			TaskParameters task = ProcessingTaskCreator.CreateLiveTrackerSliceCleanUpTask(
				parametersHolder,
				cutIndex,
				projectHelper.CurrentProject.DisplayName
			);

			// Queued at VeryLow priority.
			manager.AddTasksToQueue(tileLayer, new List<TaskParameters> { task }, TaskPriority.VeryLow);
		}

		private void EnqueueTasksForCut(
			ITileLayer tileLayer,
			int iCut,
			ISemAcquisitionParametersNoExtDep acq,
			ProcessingOptions options,
			CancellationToken? token = null,
			bool onlyMissing = true,
			bool generateLiveTrackerTask = true,
			IDisposable accessObject = null
		)
		{
			// Gives the order in which the energies are visited when building holders.
			int[] energyOrderingPermutation = EnergyHelper.CreateCorrectEnergyPermutation(
				acq.MeaSettings.NumberOfUsedEnergyLevels,
				acq.MeaSettings.UsedEnergiesReferenceEnergyIndex
			);

			List<ProcessingParametersHolder> paramsHolders = CreateProcessingParametersHolderForEachTile(
				tileLayer,
				iCut,
				acq,
				token,
				onlyMissing,
				energyOrderingPermutation,
				options
			);
			foreach (ProcessingParametersHolder paramsHolder in paramsHolders)
			{
				// Checked between holders, so a cancel stops queuing part-way through a cut.
				token?.ThrowIfCancellationRequested();
				// A live tracker task is added only when the caller asks for one and the options
				// enable it, at VeryLow priority before the raw-image tasks of the same holder.
				if (generateLiveTrackerTask && options.LiveTracker.Use)
				{
					manager.AddTasksToQueue(
						tileLayer,
						new List<TaskParameters> { ProcessingTaskCreator.CreateLiveTrackerTask(paramsHolder) },
						TaskPriority.VeryLow,
						accessObject
					);
				}

				// The raw-image task list goes in at the default priority, with the same access
				// object.
				manager.AddTasksToQueue(
					tileLayer,
					ProcessingTaskCreator.RawImageAcquired(paramsHolder),
					default(TaskPriority),
					accessObject
				);
			}
		}

		private List<ProcessingParametersHolder> CreateProcessingParametersHolderForEachTile(
			ITileLayer tileLayer,
			int iCut,
			ISemAcquisitionParametersNoExtDep acq,
			CancellationToken? token,
			bool onlyMissing,
			int[] energyOrderingPermutation,
			ProcessingOptions options
		)
		{
			var paramsHolders = new List<ProcessingParametersHolder>();
			foreach (int iEnergy in energyOrderingPermutation)
			{
				for (var i = 0; i < tileLayer.Rows; i++)
				{
					for (var j = 0; j < tileLayer.Columns; j++)
					{
						token?.ThrowIfCancellationRequested();
						// The tile grid is indexed column first, then row.
						ITile tile = tileLayer.Tiles[j, i];
						// Example: cut 3 with 2 energies in use and energy 1 gives plane 7.
						int planeIndex = iCut * acq.MeaSettings.NumberOfUsedEnergyLevels + iEnergy;
						ISemPlaneInfo planeInfo = acq.ProcessingParameters.PlaneInfos.Values.FirstOrDefault(
							z => z.PlaneIndex == planeIndex
						);
						// A plane with no recorded info counts as unprocessed and not deleted.
						bool isProcessed = planeInfo?.IsProcessed ?? false;
						bool isPlaneDeleted = planeInfo?.IsDeleted == true;

						// figure out on what to operate
						if (tile.Acquired && !isPlaneDeleted && ((onlyMissing && !isProcessed) || !onlyMissing))
						{
							ProcessingParametersHolder p = PrepareParamsHolder(tileLayer, acq, options);
							// If there is no PlaneInfo then we don't know where the plane is.
							if (tileLayer.PlaneInfos.ContainsKey(planeIndex))
							{
								double planeDepth = tileLayer.PlaneInfos[planeIndex].PlaneDepth.Meters;
								p.TileImage = new TileImageInfo(
									i,
									j,
									iCut,
									iEnergy,
									0,
									tileLayer.TilePixelWidth,
									tileLayer.TilePixelHeight,
									planeDepth
								);
								paramsHolders.Add(p);
							}
						}
					}
				}
			}

			return paramsHolders;
		}

		public void ProcessTileIfRequired(
			ITileLayer tileLayer,
			Pair<int> tileCoordinates,
			int plane,
			string imageLocation,
			int channel
		)
		{
			Log.Info(this, $@"TileLayer: {tileLayer.DisplayName}");

			ISemAcquisitionParametersNoExtDep acq = projectHelper.GetTilesetParameters(tileLayer);
			// Maps tilesets get no tasks from this method.
			if (!acq.IsMapsTileset)
			{
				var energyStackInfo = new EnergyStackInfo();
				energyStackInfo.FromMeaSettings(acq.MeaSettings);
				ProcessingOptions options = PrepareProcessingOptions(acq);
				ProcessingParametersHolder paramsHolder = PrepareParamsHolder(tileLayer, acq, options);

				var cutIndex = 0;
				var energyIndex = 0;
				// Splits the flat plane index into cut and energy. Example: plane 7 with 3
				// energies gives cut 2, energy 1. With zero energies both stay 0 and no division
				// happens.
				if (energyStackInfo.Ne > 0)
				{
					cutIndex = plane / energyStackInfo.Ne;
					energyIndex = plane % energyStackInfo.Ne;
				}

				double planeDepth = tileLayer.PlaneInfos[plane].PlaneDepth.Meters;
				// Y is passed as the row and X as the column.
				paramsHolder.TileImage = new TileImageInfo(
					tileCoordinates.Y,
					tileCoordinates.X,
					cutIndex,
					energyIndex,
					channel,
					tileLayer.TilePixelWidth,
					tileLayer.TilePixelHeight,
					planeDepth
				);

				// The holder's options decide whether a live tracker task is queued.
				if (paramsHolder.TilesetProcessingOptions.LiveTracker.Use)
				{
					manager.AddTasksToQueue(
						tileLayer,
						new List<TaskParameters> { ProcessingTaskCreator.CreateLiveTrackerTask(paramsHolder) },
						TaskPriority.VeryLow
					);
				}

				// Raw-image processing is queued only if processing after acquisition is enabled
				// and at least one energy level is configured.
				if (acq.ProcessingParameters.ProcessAfterAcquisition
				    && acq.MeaSettings.NumberOfEnergyLevels > 0
				   )
				{
					manager.AddTasksToQueue(
						tileLayer,
						ProcessingTaskCreator.RawImageAcquired(paramsHolder),
						default(TaskPriority)
					);
				}
			}
		}
	}
}
